using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellemex.Framework.Picker.DataModel;
using Ellemex.Framework.Picker.ViewModels;

namespace Ellemex.Framework.Picker.DataLibrary
{
    public static class CustomExtensions
    {
        /// <summary>
        /// Reports the exception to the trace listeners as a failed assertion and returns.
        /// </summary>
        public static void Assert(this Exception exception)
        {
            Trace.Fail(exception.Message, exception.ToString());
        }

        /// <summary>
        /// Index of the view model that shows the data model, or -1.
        /// </summary>
        public static int IndexOf<T>(this IList<T> viewModels, FileItemDataModel dataModel) where T : FileItemViewModel
        {
            for (int i = 0; i < viewModels.Count; i++)
            {
                if (viewModels[i].DataModel == dataModel)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
