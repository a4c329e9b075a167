/*
 * Checks that store texts come back in Chinese through the catalogue's glossary. The paths tested
 * are TargetRes's GetModInfoChs and GetNewFeatureChs, Trans.Instance.ToChs for each provider name,
 * and ProAPI.GoogleTran. Errors come back as empty results with the reason in StateMsg or err.
 */
using Interface.TargetGet;
using JallaNix.API;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// Translation through the stand-in's translators, which look the text up in the catalogue's glossary.
    /// </summary>
    public class TranslateTests
    {
        [Fact]
        public void StoreTextsComeBackInChinese()
        {
            Assert.Equal("解锁高级版", new TargetRes { ModInfo = "Premium unlocked" }.GetModInfoChs());
            Assert.Equal("无限金钱", new TargetRes { ModInfo = "Unlimited money?" }.GetModInfoChs());
            // Text with no glossary entry, here already Chinese, gives an empty string, and so
            // does an unset ModInfo.
            Assert.Equal("", new TargetRes { ModInfo = "解锁全部关卡" }.GetModInfoChs());
            Assert.Equal("", new TargetRes().GetModInfoChs());

            var res = new TargetRes { NewFeature = "Bug fixes and performance improvements." };
            Assert.Equal("修复错误并提升性能。", res.GetNewFeatureChs());
            // A successful translation leaves StateMsg empty.
            Assert.Equal("", res.StateMsg);
            Assert.Equal("", new TargetRes().GetNewFeatureChs());
        }

        [Fact]
        public void EachProviderTranslatesLineByLine()
        {
            // 有道智云 signs the first and last 10 characters of a text over 20 characters.
            Assert.Equal("修复错误并提升性能。", Trans.Instance.ToChs("youdao2", "Bug fixes and performance improvements.", out string err));
            Assert.Equal("", err);
            // Input split on "\n" is translated line by line and joined again with "\r\n".
            Assert.Equal("解锁高级版\r\n无广告", Trans.Instance.ToChs("youdao", "Premium unlocked\nNo ads", out err));
            Assert.Equal("解锁高级版\r\n无广告", Trans.Instance.ToChs("baidu", "Premium unlocked\nNo ads", out err));
            Assert.Equal("", err);
            // An unknown provider name gives an empty result, and err names that provider.
            Assert.Equal("", Trans.Instance.ToChs("bing", "No ads", out err));
            Assert.Equal("不支持的翻译接口:bing", err);
        }

        [Fact]
        public void GoogleTranslatesBetweenTheWrappersLanguages()
        {
            Assert.Equal("你好世界", ProAPI.GoogleTran("Hello world", "auto", "zh-CN", out string err));
            Assert.Equal("", err);
            // An unsupported target language gives an empty result with the HTTP 400 error text in
            // err.
            Assert.Equal("", ProAPI.GoogleTran("Hello world", "auto", "xx", out err));
            Assert.Contains("Error 400 (Bad Request)", err);
        }
    }
}
