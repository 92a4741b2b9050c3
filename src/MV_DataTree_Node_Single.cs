/*
 * Leaf row for a single line: it is never expandable, and its text is split up front into
 * highlighted parts from the element's name and highlights.
 */
namespace OTLoV
{
    public class MV_DataTree_Node_Single : MV_DataTree_Node
    {

        #region Properties

        public Gui_Text_with_Highlights PartitionedText { get; private set; }

        #endregion


        public MV_DataTree_Node_Single(TextUtils.dElement Link, int Level)
            : base(Link, Level)
        {
            _IsExpandable = false;
            PartitionedText = new Gui_Text_with_Highlights(Link.Name, Link.Highlights);
        }



    }
}
