/*
 * Extends the Xamarin.Forms Entry with extra appearance and keyboard settings and with callbacks
 * for the return key and for swipes. The class only stores the settings. Most are bindable
 * properties, while a few are plain properties that bindings cannot target. The callbacks run only
 * when other code calls RaiseReturnKeyPressed, OnLeftSwipe or OnRightSwipe.
 */
using System;
using Xamarin.Forms;
using SMFramework.Enumerations;
using System.Windows.Input;
using SMFramework.Styles;

namespace SMFramework.Controls
{
    public class SMEntry : Entry
    {
        #region BindableProperties

        public static readonly BindableProperty FontProperty = BindableProperty.Create(
                                                                "Font",
                                                                typeof(Font),
                                                                typeof(SMEntry),
                                                                default(Font),
                                                                BindingMode.OneWay
                                                            );

        /// <summary>
        /// HasBorder (bindable, default true) and HideBorder (plain, default false) are separate
        /// values; this class does not reconcile them.
        /// </summary>
        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(
                                                               "HasBorder",
                                                               typeof(bool),
                                                               typeof(SMEntry),
                                                                true,
                                                               BindingMode.OneWay
                                                            );

        /// <summary>
        /// The default is read from Styles.Colors.MainColor once, when SMEntry's static fields
        /// initialize. A later change to the framework's main color does not alter this default,
        /// even for entries created afterwards.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(
                                                                "PlaceholderTextColor",
                                                                typeof(Color),
                                                                typeof(SMEntry),
                                                                Styles.Colors.MainColor,
                                                                BindingMode.OneWay
                                                            );

		#endregion BindableProperties

		#region Propiedades

        /// <summary>
        /// int.MaxValue as the default means no length limit unless one is set; this class does not
        /// trim Text itself.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(
                                                      "MaxLength",
                                                      typeof(int),
		                                              typeof(SMEntry),
		                                              int.MaxValue,
		                                              BindingMode.OneWay
                                                   );

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        /// <summary>
        /// TextSuggestionsActivate, TextSize and HideBorder are plain auto-properties. They can be
        /// set in code or XAML, but they cannot be the target of a binding and raise no change
        /// notification.
        /// </summary>
        public bool TextSuggestionsActivate { get; set; }

        public double TextSize { get; set; }

        /// <summary>
        /// The generic Create takes the property name from the bp =&gt; bp.ReturnKey expression;
        /// the default, null, means no return key type was chosen.
        /// </summary>
        public static readonly BindableProperty ReturnKeyTypeProperty = BindableProperty.Create<SMEntry, ReturnKeyType?>(bp => bp.ReturnKey,
                                                                                                 default(ReturnKeyType?),
                                                                                                 BindingMode.OneWay,
                                                                                                 null,
                                                                                                 null,
                                                                                                 null);

        public ReturnKeyType? ReturnKey
        {
            get => (ReturnKeyType?)GetValue(ReturnKeyTypeProperty);
            set => SetValue(ReturnKeyTypeProperty, value);
        }

        /// <summary>
        /// Defaults to null; nothing in this class executes it, RaiseReturnKeyPressed included.
        /// </summary>
        public static readonly BindableProperty ReturnKeyActionCommandProperty = BindableProperty.Create<SMEntry, ICommand>(bp => bp.ReturnKeyActionCommand,
                                                                                                         default(ICommand),
                                                                                                         BindingMode.OneWay,
                                                                                                         null,
                                                                                                         null,
                                                                                                         null);

        public bool HideBorder
        {
            get;
            set;
        }

        public ICommand ReturnKeyActionCommand
        {
            get => (ICommand)GetValue(ReturnKeyActionCommandProperty);
            set => SetValue(ReturnKeyActionCommandProperty, value);
        }

        /// <summary>
        /// These are public delegate fields rather than events: assigning with = replaces every
        /// earlier handler, and any code holding the entry can invoke or clear them.
        /// </summary>
        public Action OnReturnKeyPressed;
        public EventHandler LeftSwipe;
        public EventHandler RightSwipe;


        /// <summary>
        /// Runs OnReturnKeyPressed if one is set; with none set the call does nothing.
        /// </summary>
        public void RaiseReturnKeyPressed()
        {
            if (OnReturnKeyPressed != null)
            {
                OnReturnKeyPressed();
            }
        }

        /// <summary>
        /// Re-raises the swipe with this entry as sender, not the sender passed in, and forwards e
        /// unchanged; nothing happens without subscribers. Both raisers are internal, so only code
        /// in the same assembly can trigger swipes.
        /// </summary>
        internal void OnLeftSwipe(object sender, EventArgs e)
        {
            LeftSwipe?.Invoke(this, e);
        }
        internal void OnRightSwipe(object sender, EventArgs e)
        {
            RightSwipe?.Invoke(this, e);
        }

        #endregion
    }
}
