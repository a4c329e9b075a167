/*
 * Holds the state carried while writing document text: whether to emit leading whitespace, whether
 * the last character was a space, and a list index. The first-text flag sits in a shared
 * BoolWrapper, so several info objects can see one update.
 */
namespace HtmlAgilityPack
{
	internal class PreceedingDomTextInfo
	{
        public readonly BoolWrapper IsFirstTextOfDocWritten;

        public PreceedingDomTextInfo(BoolWrapper isFirstTextOfDocWritten)
		{
			IsFirstTextOfDocWritten = isFirstTextOfDocWritten;
		}

		public bool WritePrecedingWhiteSpace { get; set; }

		public bool LastCharWasSpace { get; set; }

		public int ListIndex { get; set; }
	}

    internal class BoolWrapper
    {
        public bool Value { get; set; }

        public BoolWrapper()
        {
        }

        public static implicit operator bool(BoolWrapper boolWrapper)
        {
            return boolWrapper.Value;
        }

        /// <summary>
        /// Each conversion from bool builds a new wrapper, so a flag is shared only when the same
        /// instance is passed around.
        /// </summary>
        public static implicit operator BoolWrapper(bool boolWrapper)
        {
            return new BoolWrapper
            {
                Value = boolWrapper
            };
        }
    }
}
