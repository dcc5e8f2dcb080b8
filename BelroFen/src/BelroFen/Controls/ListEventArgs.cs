using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace BelroFen.Controls
{
    /// <summary>
    /// List event arguments.
    /// </summary>
    public class ListEventArgs : EventArgs
    {
        /// <summary>
        /// The data.
        /// </summary>
        public List<object> Data { get; set; }

        public ListEventArgs()
        {
        }

        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="data">Data.</param>
        public void Add(object data)
        {
            // Data stays null until the first Add, so an args object that was never added to has
            // no list.
            if (Data == null)
            {
                Data = new List<object>();
            }

            Data.Add(data);
        }
    }
}
