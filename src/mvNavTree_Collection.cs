/*
 * Top-level navigation list holding one mvNavTree per template, in input order, each built through
 * mvNavTree.Create.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace OTLoV
{
    /// <summary>
    /// View Model class for NavTree Collection.
    /// </summary>
    public class mvNavTree_Collection : List<mvNavTree>
    {
        #region Constructor

        public mvNavTree_Collection(IEnumerable<TextUtils.dTemplate> Items)
        {
            foreach (TextUtils.dTemplate template in Items)
            {
                this.Add(mvNavTree.Create(template));
            }
        }
        #endregion


    }
}
