namespace TelleBex.UI_Classes
{
    //Interface for shared motion dialog properties and methods
    public interface IMotionFunctions
    {
        bool CardConnected();
        /// <summary>
        /// This is the query that pairs with the SetFixedHomeIn and SetDynamicHomeIn setters below.
        /// </summary>
        bool FixedHomeIn();
        void SetHomeOutPosition();
        void SetDynamicHomeInOffset();
        void SetFixedHomeIn();
        void SetDynamicHomeIn();
    }
}
