namespace TelneRen.AI
{
    /// <summary>
    /// Gives a state typed access to the object it acts for.
    /// </summary>
    public class StateBaseGeneric<T> : StateBase
    {
        protected T owner;  // Owner (object) of the state
        
        // Constructor
        public StateBaseGeneric(T inOwner)
        {
            owner = inOwner;
        }
    }
}
