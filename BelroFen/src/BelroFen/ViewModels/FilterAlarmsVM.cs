/*
 * Holds the state of an alarm filter: a duration range shown both as two slider positions and as
 * two editable text labels, plus a list of chosen signals. Slider positions map to seconds through
 * an exponential curve in GetExponentialValue and back through GetExponentialValueInverse, and
 * GetLabelOfValue turns a position into a compact label such as 1' 30". Each range property
 * updates its paired text or slider through private setters that skip the other property's logic,
 * so one change never bounces back, and the public isOnEntry flags decide which side leads.
 * Signals are picked on a pushed search page, handed over through static fields on SearchVM, and
 * merged back without duplicates up to SignalsVM.MAXIMUM_SIGNALS.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using SMFramework.ViewModels;
using BelroFen.Resources;
using BelroFen.Managers;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Controls;
using SellaNor.WebAPI.Basic.Dates;
using Humanizer;
using System.Linq;
using System.Globalization;

namespace BelroFen.ViewModels
{
    public class FilterAlarmsVM : BaseViewModel
    {
        /// <summary>
        /// These are slider positions, not seconds; seconds come from GetExponentialValue. The
        /// constructor sets RangeEnd to DurationMaximum + 1, a position whose label reads Unlimited
        /// when the curve maps it past DurationMaximum.
        /// </summary>
        private double _rangeStart = 0;
        private double _rangeEnd = 0;
        private string _rangeStartText;
        private string _rangeEndText;
        private CustomObservableCollection<SignalWithRealTime> _signals;
        /// <summary>
        /// Callers set these while the range is being typed: when true, the text setter drives the
        /// slider position and the slider setter leaves the text alone.
        /// </summary>
        public bool isOnEntryRangeStart = false;
        public bool isOnEntryRangeEnd = false;

        /// <summary>
        /// The private setters notify only their own property and skip the paired-update logic in
        /// the public setters, which is what stops slider and text from updating each other in a
        /// loop.
        /// </summary>
        private void SetRangeStart(double value)
        {
            SetProperty(ref _rangeStart, value, "RangeStart");
        }

        private void SetRangeEnd(double value)
        {
            SetProperty(ref _rangeEnd, value, "RangeEnd");
        }

        private void SetRangeStartText(string value)
        {
            SetProperty(ref _rangeStartText, value, "RangeStartText");
        }

        private void SetRangeEndText(string value)
        {
            SetProperty(ref _rangeEndText, value, "RangeEndText");
        }

        public double RangeStart
        {
            get { return _rangeStart; }
            set
            {
                SetRangeStart(value);
                if (!isOnEntryRangeStart) //Si el Text ha sido el que ha cambiado el slider, no necesita cambiar el texto.
                {
                    SetRangeStartText(GetLabelOfValue(value));
                }
            }
        }

        public double RangeEnd
        {
            get { return _rangeEnd; }
            set
            {
                SetRangeEnd(value);
                // As with RangeStart, the text is left as typed while the entry is driving the change.
                if (!isOnEntryRangeEnd)
                {
                    SetRangeEndText(GetLabelOfValue(value));
                }
            }
        }

        public string RangeStartText
        {
            get { return _rangeStartText; }
            set
            {
                SetRangeStartText(value);
                if (isOnEntryRangeStart) //Si el slider ha sido el que ha cambiado el Text, no necesita cambiar el slider.
                {
                    // The text is parsed to seconds and mapped back to a slider position, and -1
                    // leaves the slider as it is. For example, with DurationMaximum 1000, text
                    // that yields 44 seconds maps to position 500.
                    int segundos = Format.ConvertToSeconds(value);
                    if (segundos != -1) //Si ha encontrado segundos
                    {
                        SetRangeStart(GetExponentialValueInverse(segundos, 0, Convert.ToInt32(AlarmManager.DurationMaximum)));
                    }
                }
            }
        }

        public string RangeEndText
        {
            get { return _rangeEndText; }
            set
            {
                SetRangeEndText(value);
                // Unlike RangeStartText, this setter converts on every set, whatever
                // isOnEntryRangeEnd holds. The Unlimited label has no seconds to parse, so it maps
                // straight to DurationMaximum + 1, the same position the constructor uses.
                if (value.Equals(AppResources.Unlimited))
                {
                    SetRangeEnd(AlarmManager.DurationMaximum + 1);
                }
                else
                {
                    int segundos = Format.ConvertToSeconds(value);
                    if (segundos != -1) //Si ha encontrado segundos
                    {
                        SetRangeEnd(GetExponentialValueInverse(segundos, 0, AlarmManager.DurationMaximum));
                    }
                }
            }
        }

        public CustomObservableCollection<SignalWithRealTime> Signals
        {
            get { return _signals; }
            set { SetProperty(ref _signals, value); }
        }

        public FilterAlarmsVM() : base()
        {
            // Going through the public setters also fills both labels: position 0 gives 0" and
            // DurationMaximum + 1 is meant to read as Unlimited.
            RangeStart = 0;
            RangeEnd = AlarmManager.DurationMaximum + 1;
            Signals = new CustomObservableCollection<SignalWithRealTime>();
        }

        public async Task SelectSignals()
        {
            // The current selection and a flag are handed over through static fields on SearchVM
            // before the search page is pushed, and the handler is attached to the returned view
            // model only after navigation completes.
            SearchVM.SignalsPreviouslySelectedAlarms = Signals;
            SearchVM.comesFromAlarmsToSearchOfFilterAlarms = true;
            SignalsSearchVM vm = await Navigator.PushAsync<SignalsSearchVM>();
            vm.AcceptClicked += Vm_AcceptClicked;
        }

        private void Vm_AcceptClicked(object sender, EventArgs e)
        {
            // The static hand-over is cleared first, so a later search does not see this
            // selection.
            SearchVM.SignalsPreviouslySelectedAlarms = null;
            // The event data must be SignalEventArgs; any other type throws InvalidCastException
            // here.
            SignalEventArgs ev = (SignalEventArgs)e;
            var result = ConvertToObsColl(ev.signals);
            var toAddSignals = new CustomObservableCollection<SignalWithRealTime>();
            // A null or empty result adds nothing. Signals whose PID is already in Signals are
            // dropped before the limit is checked.
            if (result != null && result.Count > 0)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    if (!IsDuplicated(result[i])) { toAddSignals.Add(result[i]); }
                }
                
                // Si el número de señales ya agregadas y las nuevas seleccionadas supera el máximo se las sigue agregando hasta llegar al máximo
                if (((Signals.Count + toAddSignals.Count) > SignalsVM.MAXIMUM_SIGNALS))
                {
                    MessageHelper.ShowInformationMessage(string.Format(AppResources.CannotSelectMoreSignals, SignalsVM.MAXIMUM_SIGNALS), 1500);
                    // Only the free slots are filled, in selection order: with a maximum of 10, 8
                    // already chosen and 5 new, the message shows and 2 are added. If Signals
                    // already holds the maximum or more, nothing is added.
                    if (Signals.Count <= SignalsVM.MAXIMUM_SIGNALS)
                    {
                        int limiteQuedan = SignalsVM.MAXIMUM_SIGNALS - Signals.Count;

                        for (int i = 0; i < limiteQuedan; i++)
                        {
                            Signals.Add(toAddSignals[i]);
                        }
                    }
                }
                else
                {
                    Signals.AddRange(toAddSignals);
                }
            }
        }

        /// <summary>
        /// Matching is on signal.PID through Equals, so two wrappers of the same signal count as
        /// duplicates even when they are different objects. A null or empty Signals means no
        /// duplicate.
        /// </summary>
        private bool IsDuplicated(SignalWithRealTime signalWithRealTime)
        {
            bool isDuplicated = false;
            if (Signals != null && Signals.Count > 0)
            {
                for (int j = 0; j < Signals.Count; j++)
                {
                    if (Signals[j].signal.PID.Equals(signalWithRealTime.signal.PID))
                    {
                        isDuplicated = true;
                    }
                }
            }

            return isDuplicated;
        }

        /// <summary>
        /// Each Signal is wrapped with a fresh RealTimeValue and real-time display turned off. Null
        /// input returns null and an empty list returns an empty collection, and the caller treats
        /// both as adding nothing.
        /// </summary>
        private CustomObservableCollection<SignalWithRealTime> ConvertToObsColl(List<Signal> signals)
        {
            CustomObservableCollection<SignalWithRealTime> signalsWithRealTime = null;

            if (signals != null)
            {
                signalsWithRealTime = new CustomObservableCollection<SignalWithRealTime>();

                if (signals.Count > 0)
                {
                    for (int i = 0; i < signals.Count; i++)
                    {
                        SignalWithRealTime s = new SignalWithRealTime();
                        s.signal = signals[i];
                        s.realTimeValue = new RealTimeValue();
                        s.IsVisibleRealTime = false;
                        signalsWithRealTime.Add(s);
                    }
                }
            }

            return signalsWithRealTime;
        }
        public static string GetLabelOfValue(double value)
        {
            // The slider position is first turned into seconds; exactly zero and anything past
            // DurationMaximum get fixed labels.
            double segundos = GetExponentialValue(value, 0, AlarmManager.DurationMaximum);
            string result;
            if (segundos == 0)
            {
                result = "0\"";
            }
            else if (segundos > AlarmManager.DurationMaximum)
            {
                result = AppResources.Unlimited;
            }
            else //Transformacion humanize
            {
                // English culture is forced so the unit words match the Replace calls, and plural
                // forms are replaced before singular ones, otherwise years would become Ys.
                // Example: 90 s humanizes to "1 minute, 30 seconds", the unit swaps give "1 ', 30
                // "", dropping spaces gives 1',30" and the comma then becomes a space, ending as
                // 1' 30".
                result = TimeSpan.FromSeconds(segundos).Humanize(maxUnit: Humanizer.Localisation.TimeUnit.Year
                                                                     , culture: new CultureInfo("en")
                                                                     , minUnit: Humanizer.Localisation.TimeUnit.Second
                                                                     , precision: 6
                                                                     , collectionSeparator: ", ").Replace("years", "Y").Replace("months", "M").Replace("weeks", "w").Replace("days", "d").Replace("hours", "h").Replace("minutes", "'").Replace("seconds", "\"")
                                                                    .Replace("year", "Y").Replace("month", "M").Replace("week", "w").Replace("day", "d").Replace("hour", "h").Replace("minute", "'").Replace("second", "\"")
                                                                    .Replace(" ", "").Replace(",", " ");
            }

            return result;
        }
        /// <summary>
        /// Inverse of GetExponentialValue: position = max · ((valor − min)/(max − 1))^(1/4.5),
        /// computed as ninth roots of the squared terms, so a negative valor − min acts like its
        /// absolute value. With max 1000, 44 s gives 1000 · (44/999)^(2/9) ≈ 499.6, rounded to 500.
        /// </summary>
        public static double GetExponentialValueInverse(double valor, double min, double max)
        {
            /*K = (X-Y)^2		-->  (X-Y)^2	=	X^2 + Y^2 - 2XY**/
            double parte1K = (min - valor) * (min - valor); // (X - Y)^2  = X^2 + Y^2 - 2XY  --> X es el mínimo (0), Y son los segundos
            /*(B-1)^2		-->  (B-1)^2	=	B^2 + 1 - 2·B*/
            double parte2K = (max * max - 2 * max + 1); // ( B - 1)^2  = B^2 + 1 - 2B  --> B es el número máximo de segundos
            double parte1 = max * Math.Pow(parte1K, (1 / 9.0));
            double parte2 = Math.Pow(parte2K, (1 / 9.0));
            return Math.Round(parte1 / parte2);
        }
        /// <summary>
        /// A slider position in 0..max maps to seconds as (max − 1)·(valor/max)^4.5 + min, rounded,
        /// so the low end of the slider is fine-grained and the high end coarse. With max 1000,
        /// position 500 gives 999 · 0.5^4.5 ≈ 44 s, and position max + 1 gives about 1004, which is
        /// past max and so reads as Unlimited.
        /// </summary>
        public static double GetExponentialValue(double valor, double min, double max)
        {
            double exponente = 4.5;
            valor = valor / max;
            return Math.Round(((max - 1) * Math.Pow(valor, exponente) + min));
        }
    }
}
