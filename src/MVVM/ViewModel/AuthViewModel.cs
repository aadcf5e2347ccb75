/*
 * Holds the state of the sign-in window: the view shown in the content area, a
 * verifying-subscription flag, and a small slider whose index drives the left and right arrow
 * keys. The constructor creates a LoginViewModel with a back-reference to this object and shows it
 * first. Slider commands move the index by one within 0 to MaxSlider, and every index change
 * rewrites both arrow key strings.
 */
using PelraLix.Core;
using PelraLix.MVVM.View.Dialog;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PelraLix.MVVM.ViewModel
{
    public class AuthViewModel : ViewModelBase
    {
        public GlobalViewModel Global { get; } = GlobalViewModel.Instance;
        public Action CloseAction { get; set; }

        private bool? _isVerifyingSubscription = false;
        public bool? IsVerifyingSubscription
        {
            get
            {
                return _isVerifyingSubscription;
            }
            set
            {
                _isVerifyingSubscription = value;
                OnPropertyChanged("IsVerifyingSubscription");
            }
        }

        /// <summary>
        /// Bound to the content host; assigning another view model swaps the visible view.
        /// </summary>
        private object _currentView;
        public object CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        #region UI Slider
        private ObservableCollection<object> _sliderCollection;
        public ObservableCollection<object> SliderCollection
        {
            get { return _sliderCollection; }
            set { _sliderCollection = value; OnPropertyChanged("SliderCollection"); }
        }

        /// <summary>
        /// Public fields rather than properties, so reassigning them raises no change notification.
        /// </summary>
        public LoginViewModel LoginViewModel;
        public ForgetPasswordViewModel ForgetPasswordViewModel;

        private RelayCommand forgetPasswordCommand;
        /// <summary>
        /// Shares ChangeSliderButtonCommandExecute, so it takes the same string direction
        /// parameter.
        /// </summary>
        public ICommand ForgetPasswordCommand => forgetPasswordCommand ??= new RelayCommand(ChangeSliderButtonCommandExecute);

        /// <summary>
        /// Key takes the form "{index}_LEFT", and the initial value matches index 0.
        /// </summary>
        private string _buttonLeftArrow = "0_LEFT";
        public string ButtonLeftArrow
        {
            get { return _buttonLeftArrow; }
            set { _buttonLeftArrow = value; OnPropertyChanged("ButtonLeftArrow"); }
        }

        private string _buttonRightArrow = "0_RIGHT";
        public string ButtonRightArrow
        {
            get { return _buttonRightArrow; }
            set { _buttonRightArrow = value; OnPropertyChanged("ButtonRightArrow"); }
        }

        /// <summary>
        /// Highest reachable index; with 2 the slider has positions 0, 1 and 2.
        /// </summary>
        public int MaxSlider = 2;
        private int? _sliderIndex = 0;
        public int? SliderIndex
        {
            get { return _sliderIndex; }
            set
            {
                _sliderIndex = value;
                OnPropertyChanged("SliderIndex");

                // Example: moving to index 1 gives "1_LEFT" and "1_RIGHT".
                ButtonLeftArrow = $"{_sliderIndex}_LEFT";
                ButtonRightArrow = $"{_sliderIndex}_RIGHT";
            }
        }

        private RelayCommand _changeSliderButtonCommand;
        public ICommand ChangeSliderButtonCommand => _changeSliderButtonCommand ??= new RelayCommand(ChangeSliderButtonCommandExecute);

        private void ChangeSliderButtonCommandExecute(object obj)
        {
            // The parameter is cast to string, and values other than "Right" and "Left" leave the
            // index unchanged.
            var direction = (string)obj;

            if (direction == "Right")
            {
                // Clamps at MaxSlider. At 2, another Right keeps 2 but still raises the property
                // change.
                if (SliderIndex >= MaxSlider)
                {
                    SliderIndex = MaxSlider;
                }
                else
                {
                    SliderIndex += 1;
                }
            }
            if (direction == "Left")
            {
                if (SliderIndex <= 0)
                {
                    SliderIndex = 0;
                }
                else
                {
                    SliderIndex -= 1;
                }
            }
        }
        #endregion

        public AuthViewModel()
        {
            LoginViewModel = new LoginViewModel(this);
            CurrentView = LoginViewModel;
        }
    }
}
