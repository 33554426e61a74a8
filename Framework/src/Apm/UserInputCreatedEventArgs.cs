using System;
using System.Collections.Generic;

namespace Apm
{
    /// <summary>
    /// Event arguments object for 'Data created' events. 
    /// </summary>
    public class UserInputCreatedEventArgs : EventArgs
    {
        /// <summary>
        /// Key-value pairs of data type and name
        /// </summary>
        public IDictionary<string, Type> InputFields { get; private set; }

        /// <summary>
        /// Transfer object used by input controls
        /// </summary>
        public ViewModelBase DataModel { get; private set; }

        /// <summary>
        /// Checks if all input field had valid data 
        /// </summary>
        public bool IsInputValid { get; private set; }

        /// <summary>
        /// Constructor. If no view model is given, DataModel is a new empty one and InputFields stays empty.
        /// </summary>
        /// <param name="isInputDataValid"></param>
        /// <param name="viewModel"></param>
        /// <param name="inputFields"></param>
        public UserInputCreatedEventArgs(bool isInputDataValid, ViewModelBase viewModel = null, IDictionary<string, Type> inputFields = null)
        {
            IsInputValid = isInputDataValid;
            // DataModel is never null, so handlers can use it without checking.
            DataModel = viewModel ?? new ViewModelBase();
            // Starts empty so InputFields is never null, whatever arguments are passed.
            InputFields = new Dictionary<string, Type>();

            if (viewModel != null)
            {
                // Given fields are kept only together with a view model. With viewModel null they
                // are ignored even when passed, so InputFields stays empty.
                InputFields = inputFields ?? new Dictionary<string, Type>();
            }
        }
    }
}
