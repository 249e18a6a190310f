/*
 * Event data holding the list of UpdateError objects given to the constructor; the list reference
 * is stored, not copied.
 */
using System;
using System.Collections.Generic;

namespace Obvavia.Update.Util
{
    public class UpdaterCompleteEventArgs : EventArgs
    {
        List<UpdateError> _Errors;

        public UpdaterCompleteEventArgs(List<UpdateError> errors)
        {
            _Errors = errors;
        }
        
        public List<UpdateError> Errors
        { 
            get { return _Errors; }
        }
    }
}
