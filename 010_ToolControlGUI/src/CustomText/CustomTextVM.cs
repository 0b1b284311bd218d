/*
 * Holds one editable custom text for the GUI, either as a single display name or as nine
 * per-language strings, and turns it back into a WcfCustomText. The constructor copies every value
 * from the incoming WcfCustomText. EditCommand opens an overlay that is handed this same instance.
 * GetResult builds a new object from whatever the properties hold at that moment. Switching
 * Localized on seeds all languages from DisplayName, so the order in which a caller sets
 * DisplayName and Localized decides what the language strings start with.
 */
using System.Windows;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.CustomText
{
    public class CustomTextVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Passed on to the edit overlay; the command's error handler factory is also taken from
        /// it.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Id of the source text, carried unchanged into every result GetResult builds.
        /// </summary>
        private readonly int mId;

        #region Fields
        private bool mIsNew;
        private bool mLocalized;
        private string mDisplayName;
        private string mEN, mFR, mDE, mIT, mPT, mES, mJA, mKO, mZH;
        #endregion Fields

        #region Constructor
        public CustomTextVM(WcfCustomText customText, string fieldTitle, IDisplayManagerInfo info, bool isNew = false, int maximumLength = 255)
        {
            this.mInfo = info;
            this.FieldName = fieldTitle;
            this.IsNew = isNew;
            // The field is set directly rather than through Localized, so loading an already
            // localized text does not overwrite its stored languages with the display name.
            mLocalized = customText.Localized;
            // The display name is whatever ToString on the incoming text returns, not one of its
            // language fields.
            mDisplayName = customText.ToString();
            mId = customText.Id;
            DE = customText.de;
            EN = customText.en;
            ES = customText.es;
            FR = customText.fr;
            IT = customText.it;
            JA = customText.ja;
            KO = customText.ko;
            PT = customText.pt;
            ZH = customText.zh;
            // The command can always execute and runs EditCommandExecute; it is built with the
            // global condition location and the display-overlay handler type from the info's error
            // handler factory.
            this.EditCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Global, HandlerType.DisplayOverlay_UI, true)
                    {
                        CanExecuteDelegate = x => true,
                        ExecuteDelegate = x => this.EditCommandExecute()
                    };
            this.IsNew = isNew;
            this.MaximumLength = maximumLength;
        }
        #endregion Constructor

        #region Properties
        public string FieldName { get; }

        public int MaximumLength { get; }

        public bool IsNew
        {
            get { return this.mIsNew; }
            set
            {
                if (this.mIsNew != value)
                {
                    this.mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        public bool Localized
        {
            get { return this.mLocalized; }
            set
            {
                if (this.mLocalized != value)
                {
                    this.mLocalized = value;
                    // Only the off-to-on switch copies DisplayName into all nine languages, e.g.
                    // DisplayName "Torque" makes DE through ZH all "Torque". Switching off leaves
                    // the language strings as they are, but GetResult then ignores them.
                    if (value)
                    {
                        DE = DisplayName;
                        EN = DisplayName;
                        ES = DisplayName;
                        FR = DisplayName;
                        IT = DisplayName;
                        JA = DisplayName;
                        KO = DisplayName;
                        PT = DisplayName;
                        ZH = DisplayName;
                    }
                    OnPropertyChanged(nameof(Localized));
                }
            }
        }

        public string DisplayName
        {
            // Unlike IsNew and Localized, this setter raises PropertyChanged even when the value
            // is unchanged; the language properties below behave the same way.
            get { return this.mDisplayName; }
            set
            {
                this.mDisplayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string EN
        {
            get { return this.mEN; }
            set
            {
                this.mEN = value;
                OnPropertyChanged(nameof(EN));
            }
        }

        public string FR
        {
            get { return this.mFR; }
            set
            {
                this.mFR = value;
                OnPropertyChanged(nameof(FR));
            }
        }

        public string DE
        {
            get { return this.mDE; }
            set
            {
                this.mDE = value;
                OnPropertyChanged(nameof(DE));
            }
        }

        public string IT
        {
            get { return this.mIT; }
            set
            {
                this.mIT = value;
                OnPropertyChanged(nameof(IT));
            }
        }

        public string PT
        {
            get { return this.mPT; }
            set
            {
                this.mPT = value;
                OnPropertyChanged(nameof(PT));
            }
        }

        public string ES
        {
            get { return this.mES; }
            set
            {
                this.mES = value;
                OnPropertyChanged(nameof(ES));
            }
        }

        public string JA
        {
            get { return this.mJA; }
            set
            {
                this.mJA = value;
                OnPropertyChanged(nameof(JA));
            }
        }

        public string KO
        {
            get { return this.mKO; }
            set
            {
                this.mKO = value;
                OnPropertyChanged(nameof(KO));
            }
        }

        public string ZH
        {
            get { return this.mZH; }
            set
            {
                this.mZH = value;
                OnPropertyChanged(nameof(ZH));
            }
        }
		#endregion Properties

		#region Public Methods
		public WcfCustomText GetResult()
        {
            // A non-localized text is rebuilt from the id and DisplayName only, so language
            // strings edited earlier are dropped from the result.
            if (!Localized)
            {
                return new WcfCustomText(mId, DisplayName);
            }

            // A localized result carries the nine language strings and gets no display name of its
            // own here.
            return new WcfCustomText
            {
                Id = mId,
                Localized = true,
                de = DE,
                en = EN,
                es = ES,
                fr = FR,
                it = IT,
                ja = JA,
                ko = KO,
                pt = PT,
                zh = ZH
            };
        }
		#endregion Public Methods

		#region Commands
		public ICommand EditCommand { get; }

        #region Storyboard Commands
        private void EditCommandExecute()
        {
            // The overlay receives this instance itself rather than a copy of its values.
            new CustomTextOverlayVM(this.mInfo, this).Launch();
        }
        #endregion Storyboard Commands
        #endregion Commands
	}
}
