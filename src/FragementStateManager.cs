namespace TelnoBex.Droid
{
    /// <summary>
    /// Class allows for other classes (floating menu) to tell a newly resumed / created fragment to reset the page stack
    /// </summary>
    class FragementStateManager
    {
        /// <summary>
        /// Starts false, so nothing resets until a request is made.
        /// </summary>
        bool _reset = false;

        public FragementStateManager()
        {
        }

        public void ResetStackOnNextNavigation()
        {
            _reset = true;
        }

        public bool GetResetStatus()
        {
            // Read-and-clear: only the first call after ResetStackOnNextNavigation returns true;
            // later calls return false until it is set again.
            bool temp = _reset;
            _reset = false;
            return temp;
        }
    }
}
