/*
 * Walks the user through six tutorial pages, each shown in its own grid, with Prev and Next
 * buttons moving between them. Every step change goes through the currentState setter. The setter
 * stores the step and calls the matching GoToStep method, which shows that step's grid, collapses
 * the other five and sets up the buttons. A value outside the enum's defined steps lands in the
 * setter's default branch, which closes the window. Skip and Finish close the window directly.
 */
using System.Windows;

namespace GarmeNia
{
    public partial class ImportTutorialWindow : Window
    {
        /// <summary>
        /// Numbered from 1 so the integer arithmetic in the Prev and Next handlers maps straight
        /// onto steps; Step2 to Step6 take the values 2 to 6.
        /// </summary>
        protected enum TutorialState
        {
            Step1 = 1,
            Step2,
            Step3,
            Step4,
            Step5,
            Step6
        }

        /// <summary>
        /// Backing field. Assigning it directly would skip the page update, so the shown code
        /// changes the step through currentState.
        /// </summary>
        TutorialState _currentState = TutorialState.Step1;
        TutorialState currentState
        {
            get
            {
                return _currentState;
            }

            set
            {
                _currentState = value;
                // Each assignment re-runs the page update, even when the value is unchanged.
                switch (_currentState)
                {
                    case TutorialState.Step1:
                        GoToStep1();
                        break;
                    case TutorialState.Step2:
                        GoToStep2();
                        break;
                    case TutorialState.Step3:
                        GoToStep3();
                        break;
                    case TutorialState.Step4:
                        GoToStep4();
                        break;
                    case TutorialState.Step5:
                        GoToStep5();
                        break;
                    case TutorialState.Step6:
                        GoToStep6();
                        break;
                    default:
                        // Reached for any value outside Step1 to Step6, for example 0 from
                        // pressing Prev on Step1, and closes the window.
                        Finish();
                        break;
                }
            }
        }

        public ImportTutorialWindow()
        {
            InitializeComponent();

            // Goes through the setter so Step1's grid and buttons are laid out right after the
            // controls are created.
            currentState = TutorialState.Step1;
        }

        private void GoToStep1()
        {
            // Only Step1 activates the window, bringing it to the front when the tutorial starts
            // or returns to the first step.
            this.Activate();

            Step1Grid.Visibility = Visibility.Visible;
            Step2Grid.Visibility = Visibility.Collapsed;
            Step3Grid.Visibility = Visibility.Collapsed;
            Step4Grid.Visibility = Visibility.Collapsed;
            Step5Grid.Visibility = Visibility.Collapsed;
            Step6Grid.Visibility = Visibility.Collapsed;

            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Visible;
            SkipButton.Visibility = Visibility.Visible;
            FinishButton.Visibility = Visibility.Collapsed;
        }

        private void GoToStep2()
        {
            Step2Grid.Visibility = Visibility.Visible;
            Step1Grid.Visibility = Visibility.Collapsed;
            Step3Grid.Visibility = Visibility.Collapsed;
            Step4Grid.Visibility = Visibility.Collapsed;
            Step5Grid.Visibility = Visibility.Collapsed;
            Step6Grid.Visibility = Visibility.Collapsed;

            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Visible;
            SkipButton.Visibility = Visibility.Visible;
            FinishButton.Visibility = Visibility.Collapsed;
        }

        private void GoToStep3()
        {
            Step3Grid.Visibility = Visibility.Visible;
            Step1Grid.Visibility = Visibility.Collapsed;
            Step2Grid.Visibility = Visibility.Collapsed;
            Step4Grid.Visibility = Visibility.Collapsed;
            Step5Grid.Visibility = Visibility.Collapsed;
            Step6Grid.Visibility = Visibility.Collapsed;

            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Visible;
            SkipButton.Visibility = Visibility.Visible;
            FinishButton.Visibility = Visibility.Collapsed;
        }

        private void GoToStep4()
        {
            Step4Grid.Visibility = Visibility.Visible;
            Step1Grid.Visibility = Visibility.Collapsed;
            Step2Grid.Visibility = Visibility.Collapsed;
            Step3Grid.Visibility = Visibility.Collapsed;
            Step5Grid.Visibility = Visibility.Collapsed;
            Step6Grid.Visibility = Visibility.Collapsed;

            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Visible;
            SkipButton.Visibility = Visibility.Visible;
            FinishButton.Visibility = Visibility.Collapsed;
        }

        private void GoToStep5()
        {
            Step5Grid.Visibility = Visibility.Visible;
            Step1Grid.Visibility = Visibility.Collapsed;
            Step2Grid.Visibility = Visibility.Collapsed;
            Step3Grid.Visibility = Visibility.Collapsed;
            Step4Grid.Visibility = Visibility.Collapsed;
            Step6Grid.Visibility = Visibility.Collapsed;

            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Visible;
            SkipButton.Visibility = Visibility.Visible;
            FinishButton.Visibility = Visibility.Collapsed;
        }

        private void GoToStep6()
        {
            Step6Grid.Visibility = Visibility.Visible;
            Step1Grid.Visibility = Visibility.Collapsed;
            Step2Grid.Visibility = Visibility.Collapsed;
            Step3Grid.Visibility = Visibility.Collapsed;
            Step4Grid.Visibility = Visibility.Collapsed;
            Step5Grid.Visibility = Visibility.Collapsed;

            // The last step swaps Next and Skip for Finish, so Next cannot be clicked to push the
            // state to 7.
            PrevButton.IsEnabled = true;
            NextButton.Visibility = Visibility.Collapsed;
            SkipButton.Visibility = Visibility.Collapsed;
            FinishButton.Visibility = Visibility.Visible;
        }

        private void Finish()
        {
            this.Close();
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            // Casting the integer back to the enum does no range check. Step1 minus one gives 0,
            // which the setter sends to Finish.
            currentState = (TutorialState)((int)currentState-1);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // For example, Step3 (3) becomes 4, and the setter then shows Step4's grid.
            currentState = (TutorialState)((int)currentState + 1);
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            Finish();
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            Finish();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
            // Clears Topmost after activating, so the window comes to the front on load without
            // staying above other windows.
            Topmost = false;
        }
    }
}
