/*
 * Narrows the search to signals only. Accepting raises AcceptClicked with the chosen signals
 * wrapped in SignalEventArgs and then closes the page.
 */
using System;
using System.Collections.Generic;

namespace BelroFen.ViewModels
{
	public class SignalsSearchVM : SearchVM
	{
		#region Static properties

		public static List<Models.Signal> SignalsSelectedAux { get; set; }

		#endregion

		#region Public properties

		public event EventHandler AcceptClicked;

		#endregion

		#region Constructor

		public SignalsSearchVM() : base(justSearchSignals: true)
		{
		}

		#endregion

		#region Public methods

		public async void AcceptButtonAsync()
		{
			var signalsSelected = new Helpers.SignalEventArgs { signals = SignalsSelected };
			AcceptClicked(null, signalsSelected);
			// The page is popped only after every AcceptClicked handler has returned, because the
			// event is raised synchronously.
			await Navigator.PopAsync();
		}

		#endregion
	}
}
