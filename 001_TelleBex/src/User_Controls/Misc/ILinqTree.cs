using System.Collections.Generic;

namespace TelleBex.User_Controls.Misc
{
    //
    //Summary:
    //    Interface for Linq to be able to sort through a control's content's parent hierarchy
    public interface ILinqTree<T>
    {
        //
        //Summary:
        //    All the child content of this element in the logical tree.
        //
        //Returns:
        //    The content of this element in the logical tree.
        IEnumerable<T> Children();
        //
        //Summary:
        //    The logical parent of this element.
        //
        //Returns:
        //    The parent element. This method returns null if this element has no logical parent.
        T Parent { get; }
    }
}
