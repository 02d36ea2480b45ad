/*
 * Pairs a tag name with a log4net raw layout, both settable properties with plain backing fields.
 */
using log4net.Layout;

namespace BelsaRen.Common
{
    public class SentryTag
    {
        private string _Name = string.Empty;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        /// <summary>
        /// Stays null until assigned, unlike the name, which starts as an empty string.
        /// </summary>
        private IRawLayout _Layout;

        public IRawLayout Layout
        {
            get
            {
                return _Layout;
            }
            set
            {
                _Layout = value;
            }
        }
    }
}
