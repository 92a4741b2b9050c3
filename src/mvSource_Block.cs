/*
 * A named list of source lines, copied into a new list so a block can be shown without changing
 * the source it came from.
 */
using System.Collections.Generic;
using System.Linq;
using TextUtils;

namespace OTLoV
{
    /// <summary>
    /// Representation of one of intervals, without removing it from dSource.
    /// </summary>
    public class mvSource_Block : List<string>
    {
        #region Properties

        /// <summary>
        /// Displayable name.
        /// </summary>
        public string Name { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// All three constructors copy the lines through List&lt;string&gt;'s collection
        /// constructor and differ only in parameter type; a null source throws
        /// ArgumentNullException.
        /// </summary>
        public mvSource_Block(string Name, List<string> Source)
            : base(Source)
        {
            this.Name = Name;
        }

        public mvSource_Block(string Name, string[] Source)
            : base(Source)
        {
            this.Name = Name;
        }

        public mvSource_Block(string Name, IEnumerable<string> Source)
            : base(Source)
        {
            this.Name = Name;
        }
        #endregion
    }
}
