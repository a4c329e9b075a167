// The library's one start: looks an app up by name in one app store and prints what it finds.
// Usage: example <store id> <app name>     (store ids: appbao, huawei, wandoujia, liteapks, ...)
using System;
using System.Collections.Generic;
using System.Linq;
using Interface.TargetGet;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: example <store id> <app name>");
                return 2;
            }
            ITargetGet store = TargetResResult.GetTargetGet(args[0]);
            if (store == null)
            {
                Console.Error.WriteLine("unknown store: " + args[0] + " (known: " + string.Join(", ", TargetResResult.GetTargets().Select(t => t.Id)) + ")");
                return 2;
            }
            TargetRes res = store.GetRes(string.Join(" ", args.Skip(1)));
            foreach (var p in typeof(TargetRes).GetProperties())
            {
                object value = p.GetValue(res);
                if (value is IDictionary<int, string> urls)
                {
                    value = string.Join(" ", urls.Select(u => u.Key + "=" + u.Value));
                }
                Console.WriteLine(p.Name + ": " + value);
            }
            Console.WriteLine("PreviewImgs: " + string.Join(" ", res.PreviewImgs));
            return res.IsOk ? 0 : 1;
        }
    }
}
