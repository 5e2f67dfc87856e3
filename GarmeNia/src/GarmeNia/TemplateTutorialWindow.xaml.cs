/*
 * Steps a tutorial window through pages by storing an enum state whose setter shows the matching
 * grid and sets the Prev, Next, Skip and Finish buttons. Next and Prev just increment or decrement
 * that state, so any value outside Step1 to Step4 falls to the default branch and closes the
 * window. The constructor starts at Step2, and Step1 itself delegates to the Step2 page, so only
 * three grids are ever shown.
 */
namespace GarmeNia
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class TemplateTutorialWindow : Window
    {
        protected enum TutorialState : int { Step1 = 1, Step2 = 2, Step3 = 3, Step4 = 4, }
        /// <summary>
        /// Assigning this property, including through ++ and --, immediately runs the page change;
        /// the backing field is stored first so the Go methods and later increments see the new
        /// value.
        /// </summary>
        private TutorialState currentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                this._currentState = value;

                switch (this._currentState)
                {
                    case TutorialState.Step1:
                        GoToStep1();
                        break;
                    case TutorialState.Step2:
                        this.GoToStep2();
                        break;
                    case TutorialState.Step3:
                        this.GoToStep3();
                        break;
                    case TutorialState.Step4:
                        this.GoToStep4();
                        break;
                    default:
                        Finish();
                        break;
                }
            }
        }
        private TutorialState _currentState = TutorialState.Step1;

        public TemplateTutorialWindow()
        {
            this.InitializeComponent();

            this.currentState = TutorialState.Step2;
        }

        private void GoToStep1()
        {
            this.Activate();
            PrevButton.IsEnabled = false;
            NextButton.Visibility = Visibility.Visible;
            SkipButton.Visibility = Visibility.Visible;
            FinishButton.Visibility = Visibility.Hidden;

            // Step1 sets its own button state and then shows the Step2 page, whose button settings
            // overwrite those and leave Prev enabled.
            this.GoToStep2();
        }

        private void GoToStep2()
        {
            this.Activate();
            Step2Grid.Visibility = Visibility.Visible;
            Step3Grid.Visibility = Step4Grid.Visibility = Visibility.Hidden;
            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Visible;
            SkipButton.Visibility = Visibility.Visible;
            FinishButton.Visibility = Visibility.Hidden;
        }

        private void GoToStep3()
        {
            Step3Grid.Visibility = Visibility.Visible;
            Step2Grid.Visibility = Step4Grid.Visibility = Visibility.Hidden;
            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Visible;
            SkipButton.Visibility = Visibility.Visible;
            FinishButton.Visibility = Visibility.Hidden;
        }

        private void GoToStep4()
        {
            Step4Grid.Visibility = Visibility.Visible;
            Step2Grid.Visibility = Step3Grid.Visibility = Visibility.Hidden;
            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Hidden;
            SkipButton.Visibility = Visibility.Hidden;
            // Only the last page offers Finish instead of Next and Skip, so Next cannot push the
            // state past Step4 from here.
            FinishButton.Visibility = Visibility.Visible;
        }

        private void Finish()
        {
            Close();
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            // From Step1 this gives 0, which matches no case, so the window closes.
            --this.currentState;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            ++this.currentState;
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            this.Finish();
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            this.Finish();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
                this.Activate();
        }
    }
}
