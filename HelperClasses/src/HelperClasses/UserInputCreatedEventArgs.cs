/*
 * Carries the result of user input: whether it was valid, the view model holding it, and a map of
 * input field names to their types. Without a view model, DataModel gets a new empty ViewModelBase
 * and InputFields stays empty even when fields are passed. Neither property is ever null.
 */
using System;
using System.Collections.Generic;
using Apm;

namespace ClipboardBase
{
    public class UserInputCreatedEventArgs : EventArgs
    {
        #region Constructors

        public UserInputCreatedEventArgs(bool isInputDataValid, ViewModelBase viewModel = null, IDictionary<string, Type> inputFields = null)
        {
            IsInputValid = isInputDataValid;
            DataModel = viewModel ?? new ViewModelBase();
            InputFields = new Dictionary<string, Type>();
            if (viewModel != null)
            {
                InputFields = inputFields ?? new Dictionary<string, Type>();
            }
        }

        #endregion

        #region Properties

        public IDictionary<string, Type> InputFields { get; private set; }

        public ViewModelBase DataModel { get; private set; }
        public bool IsInputValid { get; private set; }

        #endregion
    }
}
