/*
 * Couples an operation type with a keyboard value and a string-to-string map for a combobox.
 */
using System;
using System.Collections.Generic;

namespace BelroFen.Models
{
    public class OperationButton
    {
        public OperationType Type { get; set; }

        public string valueKeyboard { get; set; }

        public Dictionary<string, string> valueCombobox { get; set; }

    }
}
