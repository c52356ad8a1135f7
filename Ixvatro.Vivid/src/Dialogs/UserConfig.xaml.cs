/*
 * Settings dialog whose markup binds to a UserConfigViewModel set as its DataContext. The view
 * model can close the dialog through the CloseWindow attached property, whose change callback
 * raises Finished. The password box is copied into the view model by hand, and the view model is
 * then told it changed.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System.Windows.Controls;
    using System.Security.Authentication;
    using System.Windows;
    using System;

    /// <summary>
    /// Interaction logic for UserConfig.xaml
    /// </summary>
    public partial class UserConfig : IFinishable
    {
        #region Constructors

        public UserConfig(UserConfigViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // Set before InitializeComponent so the markup's bindings resolve against the view
            // model from the start.
            this.DataContext = this.ViewModel;

            InitializeComponent();

            this.F1KeyBinding.CommandParameter = this.ViewModel.DocumentationPath;
        }

        #endregion

        public event EventHandler Finished;
        public void OnFinished()
        {
            if (Finished != null) { Finished(this, new EventArgs()); }
        }

        #region Methods

        /// <summary>
        /// The callback runs on any change of value, false to true or back; only a UserConfig
        /// target raises Finished.
        /// </summary>
        public static readonly DependencyProperty CloseWindowProperty = DependencyProperty.RegisterAttached("CloseWindow", typeof(bool), typeof(UserConfig), new UIPropertyMetadata(false, CloseWindowChanged));

        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                // GetValue throws InvalidOperationException when called from a thread other than
                // the object's dispatcher; false is returned then.
                return (bool)obj.GetValue(CloseWindowProperty);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
        public static void SetCloseWindow(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseWindowProperty, value);
        }

        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            UserConfig win = obj as UserConfig;
            if (win == null)
                return;

            win.OnFinished();
        }
        #endregion

        public UserConfigViewModel ViewModel { get; set; }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be bound, so it is
            // copied before PasswordChanged is called, letting the view model see the new value.
            this.ViewModel.Password = this.PasswordEditBox.Password;
            this.ViewModel.PasswordChanged();


        }

    }
}
