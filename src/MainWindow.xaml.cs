/*
 * Builds chart print files by running an external command-line tool and can send them to a
 * printer. The constructor lists the print queues that the App maps to a folder. Picking a printer
 * loads chart definitions from app settings and print modes from that printer's cfg file, and the
 * ink, media, mode and chart combos then narrow one another. After the window renders,
 * command-line switches can fix choices, hide controls or end the process with an error code.
 * createPrn turns the form and those switches into tool arguments and an output name, and
 * DoProcess runs the tool on a worker thread.
 */
using MDFPatchPrint.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MessageBox = System.Windows.MessageBox;

namespace MDFPatchPrint
{
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged
    {
        #region CLI
        /// <summary>
        /// The App holds the parsed switches, keyed by switch text such as "/M".
        /// Window_ContentRendered reads them to lock or hide controls at startup, and createPrn
        /// reads them again, so a switch also overrides the form's value when the file is built.
        /// </summary>
        Dictionary<string, string> CommandLineParams
        {
            get
            {
                return (App.Current as App).CommandLineParams;
            }           
        }
        /// <summary>
        /// These stay null until Window_ContentRendered sets them to false, and to true for /F or
        /// /RL. DecideFixedInkVisiblityByCommandLine compares with == true, so the null state
        /// during the first printer load counts as not specified.
        /// </summary>
        bool? IsWhMsSpecifiedByCommandLine { get; set; }
        bool? IsOptimizerSpecifiedByCommandLine { get; set; }
        Dictionary<string, string> EngineArgsFromCommandLineParams { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Each pattern is matched case-insensitively, line by line, by getValueFromIniFile, which
        /// returns group 1. For the line "config_path = modes.cfg" it yields "modes.cfg". Anything
        /// after the value, trailing spaces included, stays in the group.
        /// </summary>
        string patternConfigPath = "config_path\\s*=\\s*(.+)$";
        /// <summary>
        /// A V2 cfg data line must not start with '/' and needs at least six comma-separated
        /// fields. Of its last five fields the third from last may be empty and the other four may
        /// not. The leading part may itself contain commas, so longer lines still match.
        /// </summary>
        string patternV2Cfg = "^[^/].+,[^,]+,[^,]+,[^,]*,[^,]+,[^,]+$";
        string patternTitleSuffix = "title_suffix\\s*=\\s*(.+)$";
        string patternCRSpeed = "cr_speed\\s*=\\s*(.+)$";
        /// <summary>
        /// /N is accepted only for names in this list. Any other chart name ends the process with
        /// ChartTypeError.
        /// </summary>
        List<string> ChartFuncAcceptList = new List<string> { "Detail" };
        /// <summary>
        /// A V1 cfg line needs at least four comma-separated parts, and its last part must be
        /// exactly six digits.
        /// </summary>
        string patternV1xCfg = "^.+,.+,.+,[0-9]{6}$";

        /// <summary>
        /// This decides which cfg parser readPrintMode uses, which argument layout and file names
        /// createPrn builds, and whether chart minimum widths are overridden. It stays V2 unless
        /// the constructor finds one of two model names in the current printer info.
        /// </summary>
        CommandLineToolVersion CmdToolVersion { get; set; } = CommandLineToolVersion.V2;
        #endregion

        #region マーク率の設定用変数
        /// <summary>
        /// Backing fields for the mark-rate and width form. The *Min and *Max values are bounds for
        /// the matching text boxes, each of which has a validation rule built with this window. The
        /// string-typed visibility fields hold the texts Visible, Hidden or Collapsed, as set in
        /// this class.
        /// </summary>
        int _paperWidth;
        private int _PaperWidthMin;
        private int _PaperWidthMax;
        private int _IDFValueLower;
        private bool _IsIDFValueLowerTextBoxValidation;
        private bool _IsIDFValueUpperTextBoxValidation;
        private int _idfValueMin;
        private int _idfInterval;
        private int _IDFIntervalMin;
        private int _IDFIntervalMax;
        private int _IDFValueMax;
        private int _IDFRecommendedMax;
        private int _IDFValueWhiteMetalMin;
        private int _IDFValueWhiteMetalMax;
        private int _IDFValueWhiteMetal;
        private bool _IDFValueLowerTextBoxEnable;
        private string _IDFValueLowerTextBoxVisible;
        private string _IDFValueLowerDummyTextBoxVisible;
        private bool _IDFIntervalTextBoxEnable;
        private string _IDFIntervalTextBoxVisible;
        private string _IDFIntervalDummyTextBoxVisible;
        private string _IDFValueUpperRangeVisible;
        private bool _IDFValueWhiteMetalEnable;
        private string _IDFValueWhiteMetalVisible;
        private bool _IDFValueUpperEnable;
        private int _IDFValueUpperMax;
        private string _IDFValueUpperString;
        private string _IDFValueUpperRangeString;
        public int PaperWidth
        {
            get { return _paperWidth; }
            set
            {
                _paperWidth = value;
                OnPropertyChanged("PaperWidth");
            }
        }
        /// <summary>
        /// After a bound changes, UpdateSource pushes the box's current text back through its
        /// binding, so the validation rules added in the constructor run again and the error state
        /// follows the new range. Because these setters touch the text boxes, they only work after
        /// InitializeComponent.
        /// </summary>
        public int PaperWidthMin
        {
            get { return _PaperWidthMin; }
            set
            {
                _PaperWidthMin = value;
                OnPropertyChanged("PaperWidthMin");
                txtPaperWidth.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        public int PaperWidthMax
        {
            get { return _PaperWidthMax; }
            set
            {
                _PaperWidthMax = value;
                OnPropertyChanged("PaperWidthMax");
                txtPaperWidth.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Changing the lower limit pushes the upper box's binding again, so its rule runs with the
        /// new lower value already stored. It also rebuilds the upper-range label, which starts at
        /// this value.
        /// </summary>
        public int IDFValueLower
        {
            get { return _IDFValueLower; }
            set
            {
                _IDFValueLower = value;
                OnPropertyChanged("IDFValueLower");
                txtIDFValueUpper.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                DeceideUpperLimitRange();
            }
        }
        /// <summary>
        /// When true, DeceideUpperLimitRange starts the label at 0 instead of IDFValueLower. The
        /// label is rebuilt before the change is announced, so listeners see both updates together.
        /// </summary>
        public bool IsIDFValueLowerTextBoxValidation
        {
            get { return _IsIDFValueLowerTextBoxValidation; }
            set
            {
                _IsIDFValueLowerTextBoxValidation = value;
                DeceideUpperLimitRange();
                OnPropertyChanged("IsIDFValueLowerTextBoxValidation");
            }
        }
        public bool IsIDFValueUpperTextBoxValidation
        {
            get { return _IsIDFValueUpperTextBoxValidation; }
            set
            {
                _IsIDFValueUpperTextBoxValidation = value;
                DeceideUpperLimitRange();
                OnPropertyChanged("IsIDFValueUpperTextBoxValidation");
            }
        }
        /// <summary>
        /// A new minimum can make either the lower or the upper entry invalid, so both boxes are
        /// pushed through their bindings again.
        /// </summary>
        public int IDFValueMin
        {
            get { return _idfValueMin; }
            set
            {
                _idfValueMin = value;
                OnPropertyChanged("IDFValueMin");
                txtIDFValueLower.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                txtIDFValueUpper.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        public int IDFInterval
        {
            get { return _idfInterval; }
            set
            {
                _idfInterval = value;
                OnPropertyChanged("IDFInterval");
            }
        }
        public int IDFIntervalMin
        {
            get { return _IDFIntervalMin; }
            set
            {
                _IDFIntervalMin = value;
                OnPropertyChanged("IDFIntervalMin");
                txtIDFInterval.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        public int IDFIntervalMax
        {
            get { return _IDFIntervalMax; }
            set
            {
                _IDFIntervalMax = value;
                OnPropertyChanged("IDFIntervalMax");
                txtIDFInterval.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        /// <summary>
        /// The maximum comes from the selected chart in DecideParameterRange. Both mark-rate boxes
        /// are re-validated against it.
        /// </summary>
        public int IDFValueMax
        {
            get { return _IDFValueMax; }
            set
            {
                _IDFValueMax = value;
                OnPropertyChanged("IDFValueMax");
                txtIDFValueLower.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                txtIDFValueUpper.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        /// <summary>
        /// DecideParameterRange sets this from the chart (White/Metal chart) or from the print mode
        /// (other charts). It is the right end of the upper-range label, so that label is rebuilt
        /// at once.
        /// </summary>
        public int IDFRecommendedMax
        {
            get { return _IDFRecommendedMax; }
            set
            {
                _IDFRecommendedMax = value;
                DeceideUpperLimitRange();
                OnPropertyChanged("IDFRecommendedMax");
            }
        }
        public int IDFValueWhiteMetalMin
        {
            get { return _IDFValueWhiteMetalMin; }
            set
            {
                _IDFValueWhiteMetalMin = value;
                OnPropertyChanged("IDFValueWhiteMetalMin");
                txtIDFValueWhiteMetal.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        public int IDFValueWhiteMetalMax
        {
            get { return _IDFValueWhiteMetalMax; }
            set
            {
                _IDFValueWhiteMetalMax = value;
                OnPropertyChanged("IDFValueWhiteMetalMax");
                txtIDFValueWhiteMetal.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        public int IDFValueWhiteMetal
        {
            get { return _IDFValueWhiteMetal; }
            set
            {
                _IDFValueWhiteMetal = value;
                OnPropertyChanged("IDFValueWhiteMetal");
            }
        }
        public bool IDFValueLowerTextBoxEnable
        {
            get { return _IDFValueLowerTextBoxEnable; }
            set
            {
                _IDFValueLowerTextBoxEnable = value;
                OnPropertyChanged("IDFValueLowerTextBoxEnable");
            }
        }
        public string IDFValueLowerTextBoxVisible
        {
            get { return _IDFValueLowerTextBoxVisible; }
            set
            {
                _IDFValueLowerTextBoxVisible = value;
                OnPropertyChanged("IDFValueLowerTextBoxVisible");
            }
        }
        public string IDFValueLowerDummyTextBoxVisible
        {
            get { return _IDFValueLowerDummyTextBoxVisible; }
            set
            {
                _IDFValueLowerDummyTextBoxVisible = value;
                OnPropertyChanged("IDFValueLowerDummyTextBoxVisible");
            }
        }
        public bool IDFIntervalTextBoxEnable
        {
            get { return _IDFIntervalTextBoxEnable; }
            set
            {
                _IDFIntervalTextBoxEnable = value;
                OnPropertyChanged("IDFIntervalTextBoxEnable");
            }
        }
        public string IDFIntervalTextBoxVisible
        {
            get { return _IDFIntervalTextBoxVisible; }
            set
            {
                _IDFIntervalTextBoxVisible = value;
                OnPropertyChanged("IDFIntervalTextBoxVisible");
            }
        }
        public string IDFIntervalDummyTextBoxVisible
        {
            get { return _IDFIntervalDummyTextBoxVisible; }
            set
            {
                _IDFIntervalDummyTextBoxVisible = value;
                OnPropertyChanged("IDFIntervalDummyTextBoxVisible");
            }
        }
        public string IDFValueUpperRangeVisible
        {
            get { return _IDFValueUpperRangeVisible; }
            set
            {
                _IDFValueUpperRangeVisible = value;
                OnPropertyChanged("IDFValueUpperRangeVisible");
            }
        }
        public bool IDFValueWhiteMetalEnable
        {
            get { return _IDFValueWhiteMetalEnable; }
            set
            {
                _IDFValueWhiteMetalEnable = value;
                OnPropertyChanged("IDFValueWhiteMetalEnable");
            }
        }
        public string IDFValueWhiteMetalVisible
        {
            get { return _IDFValueWhiteMetalVisible; }
            set
            {
                _IDFValueWhiteMetalVisible = value;
                OnPropertyChanged("IDFValueWhiteMetalVisible");
            }
        }
        public bool IDFValueUpperEnable
        {
            get { return _IDFValueUpperEnable; }
            set
            {
                _IDFValueUpperEnable = value;
                OnPropertyChanged("IDFValueUpperEnable");
            }
        }
        public int IDFValueUpperMax
        {
            get { return _IDFValueUpperMax; }
            set
            {
                _IDFValueUpperMax = value;
                OnPropertyChanged("IDFValueUpperMax");
                txtIDFValueUpper.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        /// <summary>
        /// This is held as text so it can be empty. createPrn reads the box text, where empty means
        /// no /R argument and no _r part. DecideParameterRange fills in a default only while the
        /// text is empty, so a user's value survives mode and chart changes.
        /// </summary>
        public string IDFValueUpperString
        {
            get { return _IDFValueUpperString; }
            set
            {
                _IDFValueUpperString = value;
                OnPropertyChanged("IDFValueUpperString");
            }
        }
        /// <summary>
        /// DeceideUpperLimitRange builds this text. A lower limit of 20 with a recommended maximum
        /// of 80 gives "(20 - 80(*)".
        /// </summary>
        public string IDFValueUpperRangeString
        {
            get { return _IDFValueUpperRangeString; }
            set
            {
                _IDFValueUpperRangeString = value;
                OnPropertyChanged("IDFValueUpperRangeString");
            }
        }
        #endregion マーク率の設定用変数

        #region UI設定用変数
        private string _CommentString;
        public string CommentString
        {
            get { return _CommentString; }
            set
            {
                _CommentString = value;
                OnPropertyChanged("CommentString");
            }
        }

        private int _modeNo;
        public int ModeNo
        {
            get { return _modeNo; }
            set
            {
                _modeNo = value;
                OnPropertyChanged("ModeNo");
            }
        }

        private IList<string> _inkNum = new List<string>();
        public IList<string> InkNum
        {
            get { return _inkNum; }
            set
            {
                _inkNum = value;
                OnPropertyChanged("InkNum");
            }
        }

        /// <summary>
        /// This is the root folder for generated files. Each printer writes into a subfolder named
        /// by App.GetFolderName.
        /// </summary>
        string _saveDir = "";
        public string SaveDir
        {
            get { return _saveDir; }
            set
            {
                _saveDir = value;
                OnPropertyChanged("SaveDir");
            }
        }

        ObservableCollection<string> _mediaType = new ObservableCollection<string>();
        public ObservableCollection<string> MediaType
        {
            get { return _mediaType; }
            set
            {
                _mediaType = value;
                OnPropertyChanged("MediaType");
            }
        }

        /// <summary>
        /// The constructor fills this once with the queues the App maps to a folder. Handlers index
        /// it with cmbPrinters.SelectedIndex, so the combo's items must stay in the same order as
        /// this collection.
        /// </summary>
        ObservableCollection<PrintQueue> _printers = new ObservableCollection<PrintQueue>();
        public ObservableCollection<PrintQueue> Printers
        {
            get { return _printers; }
            set
            {
                _printers = value;
                OnPropertyChanged("Printers");
            }
        }

        /// <summary>
        /// Modes holds every mode parsed from the current printer's cfg file, across all ink sets
        /// and media. ViewModes is the subset for the selected ink and media. It is replaced as a
        /// whole rather than edited, so its setter's notification rebinds the mode combo.
        /// </summary>
        ObservableCollection<PrintMode> _modes = new ObservableCollection<PrintMode>();
        public ObservableCollection<PrintMode> Modes
        {
            get { return _modes; }
            set
            {
                _modes = value;
                OnPropertyChanged("Modes");
            }
        }

        ObservableCollection<PrintMode> _viewModes = new ObservableCollection<PrintMode>();
        public ObservableCollection<PrintMode> ViewModes
        {
            get { return _viewModes; }
            set
            {
                _viewModes = value;
                OnPropertyChanged("ViewModes");
            }
        }

        /// <summary>
        /// Patterns holds chart definitions read from app settings for the selected printer. In V1
        /// their minimum width may be overridden. Filters on cmbImgName hide entries but do not
        /// remove them.
        /// </summary>
        ObservableCollection<ParamInfo> _patterns = new ObservableCollection<ParamInfo>();
        public ObservableCollection<ParamInfo> Patterns
        {
            get { return _patterns; }
            set
            {
                _patterns = value;
                OnPropertyChanged("Patterns");
            }
        }

        /// <summary>
        /// readPrintMode hides this at the start of each cfg file and shows it once any mode has an
        /// RL default. DecideFixedInkVisiblityByCommandLine hides it again when /RL was given.
        /// </summary>
        Visibility _IDFValueRLVisibility;
        public Visibility IDFValueRLVisibility
        {
            get { return _IDFValueRLVisibility; }
            set
            {
                _IDFValueRLVisibility = value;
                OnPropertyChanged("IDFValueRLVisibility");
            }
        }

        /// <summary>
        /// The selected mode's DefaultRlIdf sets this: a value of 0 or more enables it. createPrn
        /// adds /RL only while it is true.
        /// </summary>
        bool _IsIDFValueRLEnabled;
        public bool IsIDFValueRLEnabled
        {
            get { return _IsIDFValueRLEnabled; }
            set
            {
                _IsIDFValueRLEnabled = value;
                OnPropertyChanged("IsIDFValueRLEnabled");
            }
        }

        int _IDFValueRL;
        public int IDFValueRL
        {
            get { return _IDFValueRL; }
            set
            {
                _IDFValueRL = value;
                OnPropertyChanged("IDFValueRL");
            }
        }

        Visibility _advancedQualityVisibility;
        public Visibility AdvancedQualityVisibility
        {
            get { return _advancedQualityVisibility; }
            set
            {
                _advancedQualityVisibility = value;
                OnPropertyChanged("AdvancedQualityVisibility");
            }
        }

        /// <summary>
        /// These items are rebuilt from the selected mode's AdvancedQualities on each mode change.
        /// With none, AdvancedQuality becomes 0 through FirstOrDefault. /AQ is sent whenever the
        /// control is visible, even then.
        /// </summary>
        public ObservableCollection<int> AdvancedQualityItems { get; private set; } = new ObservableCollection<int>();

        int _advancedQuality;
        public int AdvancedQuality
        {
            get { return _advancedQuality; }
            set
            {
                _advancedQuality = value;
                OnPropertyChanged("AdvancedQuality");
            }
        }

        Visibility _crSpeedVisibility;
        public Visibility CRSpeedVisibility
        {
            get { return _crSpeedVisibility; }
            set
            {
                _crSpeedVisibility = value;
                OnPropertyChanged("CRSpeedVisibility");
            }
        }

        /// <summary>
        /// The constructor loads these once from the cr_speed JSON in the printer's ini. createPrn
        /// sends the selected item's ModeValue as /CS while the control is visible.
        /// </summary>
        public ObservableCollection<CRSpeedItem> CRSpeedItems { get; private set; } = new ObservableCollection<CRSpeedItem>();

        CRSpeedItem _crSpeed;
        public CRSpeedItem CRSpeed
        {
            get { return _crSpeed; }
            set
            {
                _crSpeed = value;
                OnPropertyChanged("CRSpeed");
            }
        }

        /// <summary>
        /// /HCP replaces this caption with the print text alone, after it has hidden the separate
        /// create and print buttons.
        /// </summary>
        string _createAndPrintButtonCaption = MDFPatchPrint.Properties.Resources.CreateString + " & " + MDFPatchPrint.Properties.Resources.PrintString;
        public string CreateAndPrintButtonCaption
        {
            get { return _createAndPrintButtonCaption; }
            set
            {
                _createAndPrintButtonCaption = value;
                OnPropertyChanged("CreateAndPrintButtonCaption");
            }
        }
       
        /// <summary>
        /// /QUE hides the queue combo, and /PN shows the read-only printer name. The two are set
        /// independently, so both or neither may be visible.
        /// </summary>
        Visibility _printerQueueVisibility = Visibility.Visible;
        public Visibility PrinterQueueVisibility
        {
            get { return _printerQueueVisibility; }
            set
            {
                _printerQueueVisibility = value;
                OnPropertyChanged("PrinterQueueVisibility");
            }
        }

        Visibility _printerNameVisibility = Visibility.Collapsed;
        public Visibility PrinterNameVisibility
        {
            get { return _printerNameVisibility; }
            set
            {
                _printerNameVisibility = value;
                OnPropertyChanged("PrinterNameVisibility");
            }
        }

        /// <summary>
        /// This placeholder name shows until /PN supplies the real one. It is never sent to the
        /// tool, which gets the queue's FullName.
        /// </summary>
        string _printerName = "Printer_1";
        public string PrinterName
        {
            get { return _printerName; }
            set
            {
                _printerName = value;
                OnPropertyChanged("PrinterName");
            }
        }

        Visibility _printModeVisibility;
        public Visibility PrintModeVisibility
        {
            get { return _printModeVisibility; }
            set
            {
                _printModeVisibility = value;
                OnPropertyChanged("PrintModeVisibility");
            }
        }

        Visibility _commentVisibility;
        public Visibility CommentVisibility
        {
            get { return _commentVisibility; }
            set
            {
                _commentVisibility = value;
                OnPropertyChanged("CommentVisibility");
            }
        }

        Visibility _chartFuncVisibility;
        public Visibility ChartFuncVisibility
        {
            get { return _chartFuncVisibility; }
            set
            {
                _chartFuncVisibility = value;
                OnPropertyChanged("ChartFuncVisibility");
            }
        }

        /// <summary>
        /// Only /HCP sets this. DoProcess then deletes the output file after the tool returns,
        /// whatever result the tool gave.
        /// </summary>
        bool _removePrnAfterPrint = false;
        public bool RemovePrnAfterPrint
        {
            get { return _removePrnAfterPrint; }
            set
            {
                _removePrnAfterPrint = value;
                OnPropertyChanged("RemovePrnAfterPrint");
            }
        }

        Visibility _createButtonVisibility = Visibility.Visible;
        public Visibility CreateButtonVisibility
        {
            get { return _createButtonVisibility; }
            set
            {
                _createButtonVisibility = value;
                OnPropertyChanged("CreateButtonVisibility");
            }
        }

        Visibility _printButtonVisibility = Visibility.Visible;
        public Visibility PrintButtonVisibility
        {
            get { return _printButtonVisibility; }
            set
            {
                _printButtonVisibility = value;
                OnPropertyChanged("PrintButtonVisibility");
            }
        }

        Visibility _idfUpperLimitVisibility;
        public Visibility IdfUpperLimitVisibility
        {
            get { return _idfUpperLimitVisibility; }
            set
            {
                _idfUpperLimitVisibility = value;
                OnPropertyChanged("IdfUpperLimitVisibility");
            }
        }
        #endregion UI設定用変数

        #region プリンタドライバに応じたソフト用設定変数
        /// <summary>
        /// The ink set labels also serve as keys. They fill cmbInkNum, are stored in
        /// PrintMode.UsedInk and are compared with the selected item by string equality, so
        /// changing one of these texts also changes which modes and media match.
        /// </summary>
        const string InkSetColor = "Color";
        const string InkSetColorWh = "Color + White";
        const string InkSetColorMs = "Color + Metallic Silver";
        /// <summary>
        /// Only these ink sets can select the White/Metal chart and enable the white/metal
        /// mark-rate field.
        /// </summary>
        static readonly List<string> WhMsInkSets = new List<string> { InkSetColorWh, InkSetColorMs };

        const string InkReactive = "Reactive";
        const string InkPigment = "Pigment";

        /// <summary>
        /// The 0–100 range bounds the RL value. The constructor reuses it for the white/metal
        /// field, and the /F and /RL checks test against it.
        /// </summary>
        const int IDFValueRLMin = 0;
        const int IDFValueRLMax = 100;

        /// <summary>
        /// This separator splits column 40 of a V2 line: "1;2;4" becomes the list 1, 2, 4.
        /// </summary>
        const char NumSeparator = ';';
        #endregion

        /// <summary>
        /// Order matters here. InitializeComponent must run before the range setters, because they
        /// touch the text boxes' bindings. DataContext is set before any value, so the first
        /// notifications reach the bindings.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = (App.Current as App).AppTitle;

            DataContext = this;

            #region クリアユーザーインタフェースパラメータ
            ModeNo = 0;
            // Ranges are set before the defaults. The validation rules are attached only further
            // down, so Window_ContentRendered pushes every box once to check these values after
            // the rules exist.
            IDFIntervalMin = 2;
            IDFIntervalMax = 25;
            PaperWidthMin = 25;
            PaperWidthMax = 50;
            IDFValueMin = 0;
            IDFValueWhiteMetalMin = IDFValueRLMin; IDFValueWhiteMetalMax = IDFValueRLMax;
            IDFValueUpperMax = 400;
            IDFValueUpperEnable = true;
            IsIDFValueLowerTextBoxValidation = false;
            IsIDFValueUpperTextBoxValidation = false;
            AppTitle.Text = Title;
            AdvancedQualityVisibility = Visibility.Collapsed;
            CRSpeedVisibility = Visibility.Collapsed;
            #endregion

            #region デフォルト値
            IDFValueWhiteMetal = 0;
            PaperWidth = 25;
            IDFValueLower = 0;
            IDFValueUpperString = "";
            IDFInterval = 2;
            IDFValueRL = 0;
            AdvancedQuality = 1;
            #endregion

            #region 入力数値範囲チェック機能追加
            // Each rule is added to a binding declared in XAML and is built with this window
            // rather than with fixed numbers, which lets the range setters above change what it
            // accepts.
            BindingOperations.GetBinding(txtPaperWidth, TextBox.TextProperty).ValidationRules.Add(new PaperWidthValidationRule(this));
            BindingOperations.GetBinding(txtIDFInterval, TextBox.TextProperty).ValidationRules.Add(new IntervalLimitValidationRule(this));
            BindingOperations.GetBinding(txtIDFValueLower, TextBox.TextProperty).ValidationRules.Add(new LowerLimitValidationRule(this));
            BindingOperations.GetBinding(txtIDFValueWhiteMetal, TextBox.TextProperty).ValidationRules.Add(new IDFValueWhiteMetalLimitValidationRule(this));
            BindingOperations.GetBinding(txtIDFValueUpper, TextBox.TextProperty).ValidationRules.Add(new IDFValueUpperValidationRule(this));
            BindingOperations.GetBinding(txtIDFValueRL, TextBox.TextProperty).ValidationRules.Add(new IDFRLValidationRule(this));
            #endregion

            #region ファイル一覧を生成
            // Only queues for which App.GetFolderName returns a folder are offered. Other queues
            // on the print server are ignored.
            foreach (var p in new PrintServer().GetPrintQueues())
            {
                if ((App.Current as App).GetFolderName(p.Name) != null)
                {
                    Printers.Add(p);
                }
            }

            // Output goes under Public Documents\MIVOLIX\<FolderName>\<printer folder>.
            SaveDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "MIVOLIX", (App.Current as App).FolderName);

            // With no usable printer, the printer-specific setup below is skipped. CR speed and
            // advanced quality then stay hidden and the title gets no suffix.
            if (Printers.Count == 0)
            {
                return;
            }

            var cpi = (App.Current as App).CurrentPrinterInfo;
            if (cpi != null)
            {
                // If the model name contains either of two names, the upper-limit field is hidden
                // and the V1 cfg parser, argument layout and width override are used.
                if (cpi.ModelName.Contains("SC-S40600") || cpi.ModelName.Contains("SC-S60600"))
                {
                    IdfUpperLimitVisibility = Visibility.Collapsed;
                    CmdToolVersion = CommandLineToolVersion.V1;
                }
                AdvancedQualityVisibility = cpi.HasAdvancedQuality == true ? Visibility.Visible : Visibility.Collapsed;
                
                // cr_speed holds a JSON array of CRSpeedItem from the printer's ini. The first
                // item becomes the selection, and the control is shown only when the array has
                // items. A malformed value makes the serializer throw out of the constructor.
                var crSpeedSetting = getValueFromIniFile(Path.Combine((App.Current as App).ExeDir, cpi.Path), patternCRSpeed);
                if (!String.IsNullOrWhiteSpace(crSpeedSetting))
                {
                    var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(CRSpeedItem[]));
                    using (var stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(crSpeedSetting)))
                    {
                        foreach (var item in ser.ReadObject(stream) as CRSpeedItem[])
                        {
                            CRSpeedItems.Add(item);
                        }                        
                    }
                    CRSpeed = CRSpeedItems.FirstOrDefault();
                    CRSpeedVisibility = CRSpeedItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }

                // Quotes are removed from title_suffix, so title_suffix = "ABC" adds " ABC" to the
                // title text.
                var titleSuffix = getValueFromIniFile(Path.Combine((App.Current as App).ExeDir, cpi.Path), patternTitleSuffix);
                if (!String.IsNullOrWhiteSpace(titleSuffix))
                {
                    AppTitle.Text = AppTitle.Text + " " + titleSuffix.Replace("\"",string.Empty);
                }
            }
            #endregion
        }

        #region ウィンドウのイベントハンドラなど
        /// <summary>
        /// Selecting a printer here fires cmbPrinters_SelectionChanged, which loads charts and
        /// modes. So this runs before Window_ContentRendered applies command-line choices to those
        /// lists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
            var defaultPrinter = new LocalPrintServer().DefaultPrintQueue;
           
            // The system default queue is matched by FullName. If it is not listed, or there is no
            // default, the first listed printer is taken.
            var inQueue = Printers.Where(p => p.FullName == defaultPrinter?.FullName); 
            if(inQueue.Count() > 0)
            {
                cmbPrinters.SelectedValue = inQueue.First();
            }
            else
            {                
                cmbPrinters.SelectedIndex = 0;
            }

            // /PN 指定時は使用ライセンスダイアログをスキップする。
            if (Settings.Default.LicenseAgreement || System.Environment.GetCommandLineArgs().Contains("/PN"))
            {
                
            }
            else
            {
                // The license dialog is modal. /PN is looked for in the raw argument array, not in
                // CommandLineParams. Accepting saves the agreement in user settings, so the dialog
                // is not shown again, and any other result shuts the application down.
                var window = new License() 
                {
                    Owner = this
                };
                window.ShowDialog();
            
                if(window.DialogResult == true)
                {
                    Settings.Default.LicenseAgreement = true;
                    Settings.Default.Save();
                }
                else
                {
                    (App.Current as App).Shutdown();
                }
            }
        }

        /// <summary>
        /// This runs once the window is shown. Pushing every bound box first runs the rules against
        /// the constructor's values and the ranges from the first printer selection.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            txtIDFValueWhiteMetal.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            txtPaperWidth.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            txtIDFValueLower.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            txtIDFValueUpper.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            txtIDFInterval.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            txtIDFValueRL.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            IsWhMsSpecifiedByCommandLine = false;
            IsOptimizerSpecifiedByCommandLine = false;

            // Without switches the form stays fully interactive, and the two flags above stay
            // false.
            if (!CommandLineParams.Any())
            {
                return;
            }

            string chartTypeName = string.Empty;
            PrintMode specifiedMode = null;
            string specifiedQueue = string.Empty;

            try
            {
                // Switches are handled in dictionary order. Selections that depend on one another
                // (queue, then mode, then chart) wait until the loop ends, so the order of the
                // switches does not matter.
                foreach (var param in CommandLineParams)
                {
                    switch (param.Key)
                    {
                        case "/M":
                            {
                                var found = false;
                                // For /M, the number must appear as a run of six or more digits on
                                // a line of the first listed printer's cfg file. Modes.Single must
                                // then find exactly one mode with it; otherwise it throws, and the
                                // filter below turns that into CommandLineFormatError. A number
                                // found on no line ends the process with PmiError. Example: /M
                                // 123456 matches a line containing ",123456".
                                var modeNo = int.Parse(param.Value);
                                using (var reader = new StreamReader(getCfgFile(Path.Combine((App.Current as App).ExeDir, (App.Current as App).GetFolderName(Printers.First().Name)))))
                                {
                                    var line = "";
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        var match = Regex.Match(line, "[0-9]{6,}", RegexOptions.IgnoreCase);
                                        if (match.Success && modeNo == int.Parse(match.Value))
                                        {
                                            found = true;
                                            specifiedMode = Modes.Single(p => p.Mode == modeNo);
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        Environment.Exit(Constants.PmiError);
                                        return;
                                    }
                                }
                                PrintModeVisibility = Visibility.Collapsed;
                            }
                            break;
                        case "/C":
                            CommentVisibility = Visibility.Collapsed;
                            break;
                        case "/F":
                            {
                                // /F is only range-checked here, against 0–100. createPrn reads
                                // the value again and sends it as /F when the white/metal field is
                                // enabled.
                                var whiteMetal = int.Parse(param.Value);
                                if (whiteMetal < IDFValueWhiteMetalMin || whiteMetal > IDFValueWhiteMetalMax)
                                {
                                    Environment.Exit(Constants.WhMsError);
                                    return;
                                }
                                IsWhMsSpecifiedByCommandLine = true;
                            }
                            break;
                        case "/N":
                            chartTypeName = param.Value;
                            if (!ChartFuncAcceptList.Contains(chartTypeName))
                            {
                                Environment.Exit(Constants.ChartTypeError);
                                return;
                            }
                            ChartFuncVisibility = Visibility.Collapsed;
                            break;
                        case "/RL":
                            {
                                // /RL is range-checked the same way. createPrn writes it into
                                // IDFValueRL, so it reaches the tool only when the selected mode
                                // enables RL.
                                var rl = int.Parse(param.Value);
                                if (rl < IDFValueRLMin || rl > IDFValueRLMax)
                                {
                                    Environment.Exit(Constants.OptimizerError);
                                    return;
                                }
                                IsOptimizerSpecifiedByCommandLine = true;
                            }
                            break;
                        case "/PN":
                            PrinterNameVisibility = Visibility.Visible;
                            PrinterName = param.Value;
                            break;
                        case "/QUE":
                            // /QUE must equal the Name of a listed queue exactly; otherwise the
                            // process ends with PrinterQueueError. The queue is selected after the
                            // loop.
                            specifiedQueue = param.Value;
                            if (!Printers.Any(p => p.Name == specifiedQueue))
                            {
                                Environment.Exit(Constants.PrinterQueueError);
                                return;
                            }
                            PrinterQueueVisibility = Visibility.Collapsed;
                            break;
                        // /HCP leaves only the create & print button, which then prints and
                        // deletes the generated file.
                        case "/HCP":
                            CreateButtonVisibility = Visibility.Collapsed;
                            PrintButtonVisibility = Visibility.Collapsed;
                            CreateAndPrintButtonCaption = Properties.Resources.PrintString;
                            RemovePrnAfterPrint = true;
                            break;
                        // /NJL changes nothing in the window. createPrn adds it as the last V2
                        // argument.
                        case "/NJL":
                            break;
                    }
                }

                // The queue is selected before the mode because a printer change reloads Modes and
                // resets the ink, media and mode combos. A mode chosen first would be lost.
                if (!string.IsNullOrEmpty(specifiedQueue))
                {
                    cmbPrinters.SelectedItem = Printers.Single(p => p.Name == specifiedQueue);
                }

                if (specifiedMode != null)
                {
                    // Ink and media are set first so that ViewModes narrows to the list that holds
                    // the requested mode. The mode is then found by number among the combo's items
                    // and selected last, after those handlers have reset the index to 0.
                    cmbInkNum.SelectedItem = specifiedMode.UsedInk;
                    cmbMediaType.SelectedItem = specifiedMode.MedieType;
                    foreach (var item in cmbPrintMode.Items)
                    {
                        if (((PrintMode)item).Mode == specifiedMode.Mode)
                        {
                            cmbPrintMode.SelectedItem = item;
                            break;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(chartTypeName))
                {
                    // Patterns.Single throws if no chart has that Path, for example when its app
                    // setting is missing. That exception becomes CommandLineFormatError.
                    cmbImgName.SelectedItem = Patterns.Single(p => p.Path == chartTypeName);
                }

                // This runs again after the selections above, because reloading a printer or mode
                // can make the white/metal and RL fields visible again.
                DecideFixedInkVisiblityByCommandLine();
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IndexOutOfRangeException || ex is ArgumentNullException || ex is FormatException || ex is OverflowException || ex is SerializationException)
            {
                // Only these parse and lookup failures map to CommandLineFormatError; other
                // exceptions propagate. Environment.Exit ends the process at once with the given
                // code.
                Environment.Exit(Constants.CommandLineFormatError);
            }
        }

        /// <summary>
        /// This returns null when there is no ini or it has no config_path line, and readPrintMode
        /// treats null as failure. The cfg name is taken relative to the printer folder passed in.
        /// </summary>
        private string getCfgFile(string dir)
        {
            var cfgName = getValueFromIniFile(dir, patternConfigPath);
            if (cfgName == null)
            {
                return null;
            }
            return Path.Combine(dir, cfgName);
        }

        /// <summary>
        /// The method looks for App.inifile and falls back to App.v1xInifile in the same folder.
        /// Lines are read with the system default encoding. The first line that matches wins, and
        /// null means no file or no match.
        /// </summary>
        private string getValueFromIniFile(string iniDir, string pattern)
        {
            var iniPath = Path.Combine(iniDir, (App.Current as App).inifile);
            if (!File.Exists(iniPath))
            {
                iniPath = Path.Combine(iniDir, (App.Current as App).v1xInifile);
            }

            if (File.Exists(iniPath))
            {
                using (var reader = new StreamReader(iniPath, Encoding.Default))
                {
                    var line = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        var match = Regex.Match(line, pattern, RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            return match.Groups[1].Value;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This returns false when the path is null or missing, or when a V2 line names an unknown
        /// ink suffix. In that last case, modes read before that line stay in Modes, but MediaType
        /// and the ink list are not refreshed.
        /// </summary>
        private bool readPrintMode(string cfgpath)
        {
            if (cfgpath != null && File.Exists(cfgpath))
            {
                Modes.Clear();

                // RL is hidden for the new file until some mode gives an RL default.
                IDFValueRLVisibility = Visibility.Hidden;
                
                // This becomes true when any line uses a white or metallic ink set. It decides
                // afterwards whether the white/metal field is shown for this printer.
                bool haswhms = false;
                using (var reader = new StreamReader(cfgpath, Encoding.Default))
                {
                    List<string> mediaTypes = new List<string>();
                    List<string> inkTypes = new List<string>();

                    var line = "";

                    string InkSet = null;

                    while ((line = reader.ReadLine()) != null)
                    {
                        var trimedLine = line.Trim();

                        if (CmdToolVersion == CommandLineToolVersion.V1)
                        {
                            // V1 lines are split on commas. Field 0 is the media, 1 the
                            // Resolution, 2 the NPass and 4 the mode number. For
                            // "Film,720x1200,8pass,x,123456" the display reads "720x1200 - 8pass".
                            if (Regex.Match(trimedLine, patternV1xCfg, RegexOptions.IgnoreCase).Success)
                            {
                                var values = trimedLine.Split(',');

                                var dispString = values[1] + " - " + values[2];

                                // Every V1 mode gets the Color ink set, a recommended upper value
                                // of 100, layer -1 (which keeps the white/metal field disabled),
                                // four charts and no RL or advanced-quality values.
                                Modes.Add(new PrintMode() { DisplayString = dispString, Mode = int.Parse(values[4]), MedieType = values[0], NPass = values[2], Resolution = values[1], UsedInk = InkSetColor, IDFValueRecommend = IDFValueRLMax, Layer = -1, ValidCharts = new HashSet<string>() { "Rough", "RoughS", "Detail", "TextLine" }, DefaultRlIdf = -1, AdvancedQualities = null });
                                if (!inkTypes.Contains(InkSetColor))
                                {
                                    inkTypes.Add(InkSetColor);
                                }
                                mediaTypes.Add(values[0]);
                            }
                        }
                        else if (Regex.Match(trimedLine, patternV2Cfg, RegexOptions.IgnoreCase).Success)
                        {
                            try
                            {
                                // Columns used: 0 media, 1 Resolution and 2 NPass shown as "1 -
                                // 2", 3 and 4 added to the display when non-empty, 4 the ink
                                // suffix, 5 the mode number, 9 the layer, 13 the recommended upper
                                // value, 39 the RL default and 40 the advanced qualities.
                                // "…,720x1200,8pass,,4C_CMYK,…" displays "720x1200 - 8pass
                                // 4C_CMYK".
                                var values = trimedLine.Split(',');

                                var dispString = values[1] + " - " + values[2];
                                if (!string.IsNullOrEmpty(values[3]))
                                {
                                    dispString = dispString + " " + values[3];
                                }
                                if (!string.IsNullOrEmpty(values[4]))
                                {
                                    dispString = dispString + " " + values[4];
                                }

                                const string Suffix_CMYK = "4C_CMYK";
                                const string Suffix_CMYKFyFp = "6C_CMYKFyFp";
                                const string Suffix_CKFyFp = "4C_CKFyFp";
                                const string Suffix_CMKFy = "4C_CMKFy";
                                const string Suffix_FluorescentLutFyFp = "6C_CMYKFyFp(Fluorescent LUT)";
                                const string InkSetCMYK = "CMYK";
                                const string InkSetCMYKFyFp = "CMYK + Fluorescent yellow, Fluorescent pink";
                                const string InkSetCKFyFp = "Cyan, Black, Fluorescent yellow, Fluorescent pink";
                                const string InkSetCMKFy = "Cyan, Magenta, Black, Fluorescent yellow";
                                const string InkSetFluorescentLutFyFp = "CMYK, Fluorescent yellow, Fluorescent pink";

                                const string Suffix_CMYKLcLm = "6C_CMYKLcLm";
                                const string InkSetCMYKLcLm = "CMYKLcLm";

                                // "Wh" and "Ms" are substring tests checked first, so any suffix
                                // that contains "Wh" counts as white before the exact comparisons.
                                // An empty suffix means plain Color. Every other suffix must match
                                // one of the listed constants exactly.
                                if (string.IsNullOrEmpty(values[4]))
                                {
                                    InkSet = InkSetColor;
                                }
                                else if (values[4].Contains("Wh"))
                                {
                                    InkSet = InkSetColorWh;
                                    haswhms = true;
                                }
                                else if (values[4].Contains("Ms"))
                                {
                                    InkSet = InkSetColorMs;
                                    haswhms = true;
                                }
                                else if (values[4] == Suffix_CMYK)
                                {
                                    InkSet = InkSetCMYK;
                                }
                                else if (values[4] == Suffix_CMYKFyFp)
                                {
                                    InkSet = InkSetCMYKFyFp;
                                }
                                else if (values[4] == Suffix_CKFyFp)
                                {
                                    InkSet = InkSetCKFyFp;
                                }
                                else if (values[4] == Suffix_CMKFy)
                                {
                                    InkSet = InkSetCMKFy;
                                }
                                else if (values[4] == Suffix_FluorescentLutFyFp)
                                {
                                    InkSet = InkSetFluorescentLutFyFp;
                                }
                                else if (values[4] == Suffix_CMYKLcLm)
                                {
                                    InkSet = InkSetCMYKLcLm;
                                }
                                else
                                {
                                    // One unknown ink suffix stops reading of the whole file. The
                                    // caller only logs the false result.
                                    Console.WriteLine("不適切なInkの色が入力されました。" + values[4]);
                                    return false;
                                }

                                var validCharts = new HashSet<string>();

                                // Columns 14, 19, 24, 29 and 34 each gate one chart type; "-1"
                                // means the chart is not offered for this mode. patternV2Cfg only
                                // guarantees six fields, so a shorter line throws
                                // IndexOutOfRangeException here. The catch below then skips just
                                // that line.
                                if (values[14] != "-1")
                                {
                                    validCharts.Add("WhMs");
                                }
                                if (values[19] != "-1")
                                {
                                    validCharts.Add("Rough");
                                }
                                if (values[24] != "-1")
                                {
                                    validCharts.Add("RoughS");
                                }
                                if (values[29] != "-1")
                                {
                                    validCharts.Add("Detail");
                                }
                                if (values[34] != "-1")
                                {
                                    validCharts.Add("TextLine");
                                }

                                // Column 39 is optional. A value other than -1 becomes the mode's
                                // RL default and shows the RL field; a non-numeric value throws,
                                // and the catch below skips the line.
                                var rlIdf = -1;
                                if (values.Length > 39 && values[39] != "-1")
                                {
                                    rlIdf = int.Parse(values[39]);
                                    IDFValueRLVisibility = Visibility.Visible;
                                }

                                // Every int.Parse in this initializer can throw for a non-numeric
                                // column. The mode is then not added, and neither are its ink set
                                // or media.
                                Modes.Add(new PrintMode() { DisplayString = dispString, 
                                    Mode = int.Parse(values[5]), 
                                    MedieType = values[0], 
                                    NPass = values[2], 
                                    Resolution = values[1], 
                                    UsedInk = InkSet, 
                                    IDFValueRecommend = int.Parse(values[13]), 
                                    Layer = int.Parse(values[9]), 
                                    ValidCharts = validCharts, 
                                    DefaultRlIdf = rlIdf,
                                    AdvancedQualities = ((values.Length > 40) && (values[40] != "-1")) ? values[40].Split(NumSeparator).Select(p => int.Parse(p)).ToList() : null
                                });

                                if (!inkTypes.Contains(InkSet))
                                {
                                    inkTypes.Add(InkSet);
                                }
                                mediaTypes.Add(values[0]);

                            }
                            catch (Exception ex)
                            {
                                // An error on a single line, such as too few columns or a bad
                                // number, is written to the console and only that line is skipped.
                                // The rest of the file is still read.
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }

                    Console.WriteLine("すべてのPrint Modeアイテム数" + Modes.Count);

                    // Media names are de-duplicated here; ink sets were kept unique while reading.
                    // Setting ItemsSource to a new list clears the ink selection, and the caller
                    // then selects index 0.
                    MediaType = new ObservableCollection<string>(mediaTypes.Distinct().ToList());
                    cmbInkNum.ItemsSource = inkTypes;

                    // The white/metal field is shown for this printer if any mode used a white or
                    // metallic set. DecideFixedInkVisiblityByCommandLine may hide it again just
                    // after.
                    if (haswhms)
                    {
                        IDFValueWhiteMetalVisible = "Visible";
                    }
                    else
                    {
                        IDFValueWhiteMetalVisible = "Hidden";
                    }

                    DecideFixedInkVisiblityByCommandLine();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Command-line choices override the visibility that readPrintMode sets. That is why both
        /// readPrintMode and Window_ContentRendered call this, so each printer reload hides the
        /// fields again.
        /// </summary>
        private void DecideFixedInkVisiblityByCommandLine()
        {
            // ホワイト/メタブラックインクが確定している場合
            if (IsWhMsSpecifiedByCommandLine == true)
            {
                IDFValueWhiteMetalVisible = "Hidden";

            }
            // ホワイト/メタブラックインクが確定している機種で予め/M で指定されている場合
            else if (PrintModeVisibility != Visibility.Visible && IDFValueWhiteMetalEnable == false)
            {
                IDFValueWhiteMetalVisible = "Hidden";
            }

            if (IsOptimizerSpecifiedByCommandLine == true)
            {
                IDFValueRLVisibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Rebuilds all state that depends on the printer. It clears the lists, points toolExeDir
        /// at the printer's folder, loads the charts and modes, then selects the first ink, media
        /// and mode, and those selections cascade through their handlers.
        /// </summary>
        private void cmbPrinters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var p = Printers[cmbPrinters.SelectedIndex];

            var driverPrefix = p.QueueDriver.Name.Substring(0, 12);

            MediaType.Clear();
            ViewModes.Clear();
            Modes.Clear();
            Patterns.Clear();

            var folderName = (App.Current as App).GetFolderName(p.Name);

            if (folderName != null)
            {
                toolExeDir = Path.Combine((App.Current as App).ExeDir, folderName);

                List<string> chartKeys = new List<string>() { "WhMs", "RoughS", "Rough", "Detail", "TextLine" };

                System.Console.WriteLine("The number of files starting with c is {0}.", chartKeys.Count);

                Patterns.Clear();
                foreach (var s in chartKeys)
                {
                    // Each chart key is looked up in app settings. Missing or empty keys are
                    // skipped, so only configured charts appear, in the order of chartKeys. Single
                    // quotes are turned into double quotes so the setting can hold JSON without
                    // escaping.
                    var pInfo = ConfigurationManager.AppSettings.Get(s);
                    if (!String.IsNullOrEmpty(pInfo))
                    {
                        pInfo = pInfo.Replace('\'', '\"');

                        var ser = new DataContractJsonSerializer(typeof(ParamInfo));

                        using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(pInfo)))
                        {
                            var param = ser.ReadObject(stream) as ParamInfo;

                            var pattern = @"[0-9]{1,3}";

                            // In V1, every chart except RoughS takes its minimum width from the
                            // first run of one to three digits in V1xMinWidthExceptRoughS. "30"
                            // gives 30; a setting with no digits leaves WidthMin unchanged.
                            if (CmdToolVersion == CommandLineToolVersion.V1 && param.Path != "RoughS")
                            {
                                // RoughS以外の最小幅はV1.x用の設定値で上書きする。
                                var minWidthMatch = Regex.Match(ConfigurationManager.AppSettings["V1xMinWidthExceptRoughS"], pattern);
                                if (minWidthMatch.Success)
                                {
                                    param.WidthMin = int.Parse(minWidthMatch.Value);
                                }
                            }
                            Patterns.Add(param);
                        }
                    }
                }

                if (cmbImgName.Items.Count > 0)
                {
                    cmbImgName.SelectedIndex = 0;
                }



                // A failed cfg read is only logged. The mode combos then stay empty, and later
                // handlers return early on null selections.
                if (!readPrintMode(getCfgFile(Path.Combine((App.Current as App).ExeDir, folderName))))
                {
                    Console.WriteLine("CFGファイルの読み出しに失敗しました。");
                }

                // Ink is selected before media and mode, so cmbInkNum_SelectionChanged filters
                // ViewModes before the mode index is set.
                cmbInkNum.SelectedIndex = 0;
                cmbMediaType.SelectedIndex = 0;
                cmbPrintMode.SelectedIndex = 0;

            }
        }

        /// <summary>
        /// Shows the modes for the selected ink and media, resets media and mode to the first
        /// entry, and filters the chart list. Only the white and metallic ink sets can show the
        /// White/Metal chart.
        /// </summary>
        private void cmbInkNum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ink = (string)cmbInkNum.SelectedItem;

            var media = (string)cmbMediaType.SelectedItem;

            var result = Modes.Where(m => m.UsedInk == ink && m.MedieType == media);
            ViewModes = new ObservableCollection<PrintMode>(result);

            cmbMediaType.SelectedIndex = 0;
            cmbPrintMode.SelectedIndex = 0;

            if (WhMsInkSets.Contains(ink))
            {
                // A chart stays visible when the selected mode's ValidCharts contains its Path.
                // With no mode, or null ValidCharts, the ?? true keeps it visible. Example: a mode
                // whose charts are Rough and Detail hides RoughS and TextLine.
                cmbImgName.Items.Filter = x =>
                {
                    var p = x as ParamInfo;
                    return (((cmbPrintMode.SelectedItem as PrintMode)?.ValidCharts?.Contains(p.Path)) ?? true);
                };
            }
            else
            {
                cmbImgName.Items.Filter = x =>
                {
                    var p = x as ParamInfo;

                    if (!p.Name.Equals("White/Metal Chart Print"))
                    {
                        return (((cmbPrintMode.SelectedItem as PrintMode)?.ValidCharts?.Contains(p.Path)) ?? true);

                    }
                    else
                    {
                        return false;
                    }


                };
                // Only this branch moves to the first chart, because the White/Metal chart may
                // have been selected and is now hidden.
                cmbImgName.SelectedIndex = 0;
            }
        }

        private void cmbMediaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ink = (string)cmbInkNum.SelectedItem;

            var media = (string)cmbMediaType.SelectedItem;

            // The same ink-and-media filter as the ink handler. ViewModes is rebuilt and the mode
            // is reset to the first match.
            var result = Modes.Where(m => m.UsedInk == ink && m.MedieType == media);
            ViewModes = new ObservableCollection<PrintMode>(result);

            cmbPrintMode.SelectedIndex = 0;
        }

        /// <summary>
        /// Applies the selected mode's RL default and advanced-quality list, filters the charts for
        /// the mode, and clamps the width to the chart now selected. It then recomputes the
        /// mark-rate ranges and whether the white/metal field is enabled.
        /// </summary>
        private void cmbPrintMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPrintMode.SelectedItem != null)
            {
                var pm = (PrintMode)cmbPrintMode.SelectedItem;
                var rlIdf = pm.DefaultRlIdf;

                // A negative DefaultRlIdf, such as the -1 used when column 39 is absent, disables
                // RL and leaves IDFValueRL at its last value.
                if (rlIdf >= 0)
                {
                    IsIDFValueRLEnabled = true;
                    IDFValueRL = rlIdf;
                }
                else
                {
                    IsIDFValueRLEnabled = false;
                }

                AdvancedQualityItems.Clear();
                
                if (pm.AdvancedQualities != null)
                {
                    foreach (var p in pm.AdvancedQualities)
                    {
                        AdvancedQualityItems.Add(p);
                    }
                }

                AdvancedQuality = AdvancedQualityItems.FirstOrDefault();
            }

            var curParamInfo = cmbImgName.SelectedValue as ParamInfo;

            if (curParamInfo == null)
            {
                return;
            }

            cmbImgName_Filtering_Rule();
            cmbImgName.SelectedIndex = 0;
            // If the filter leaves no chart visible, SelectedValue is null and the chart selected
            // before is kept for the width check.
            curParamInfo = cmbImgName.SelectedValue as ParamInfo ?? curParamInfo;

            // A width outside the chart's range is replaced by the chart's own Width. With
            // PaperWidth 25 and a range of 30–50, PaperWidth becomes that default.
            if (PaperWidth < curParamInfo.WidthMin || PaperWidth > curParamInfo.WidthMax)
            {
                PaperWidth = curParamInfo.Width;
            }

            DecideParameterRange();
            DecideEnableIDFValueWhiteMetal();
        }

        /// <summary>
        /// The white/metal field is enabled only for a white or metallic ink set, a chart other
        /// than White/Metal and a layer of 2 or more. With "Color + White", Detail and layer 2 it
        /// is enabled; with layer 1 or any V1 mode (layer -1) it is not.
        /// </summary>
        private void DecideEnableIDFValueWhiteMetal()
        {
            if ((cmbInkNum.SelectedItem == null) || (cmbImgName.SelectedItem == null) || (cmbPrintMode.SelectedItem == null))
            {
                return;
            }

            var SelectedInkSet = (string)cmbInkNum.SelectedItem;
            var SelectedCurve = (cmbImgName.SelectedItem as ParamInfo).Name;
            var SelectedLayer = (cmbPrintMode.SelectedItem as PrintMode).Layer;

            if (WhMsInkSets.Contains(SelectedInkSet) && SelectedCurve != "White/Metal Chart Print" && SelectedLayer >= 2)
            {
                IDFValueWhiteMetalEnable = true;
            }
            else
            {
                IDFValueWhiteMetalEnable = false;
            }
        }

        #region そのほかのイベントハンドラ
        /// <summary>
        /// Builds the upper-range label text. With Lower 20 and Recommended 80 the text is "(20 -
        /// 80(*)"; with Lower 100 and Recommended 80 it is "(100"; for Rough Chart (Serial) it is
        /// "(32 - 80(*)", whatever the lower value.
        /// </summary>
        private void DeceideUpperLimitRange()
        {
            //cmbImgNameが未選択だったら処理終了
            if (cmbImgName.SelectedItem == null)
            {
                return;
            }
            var curParamInfo = cmbImgName.SelectedItem as ParamInfo;

            if (curParamInfo.Name == "White/Metal Chart Print")
            {
                //イメージがWhite/Metal Chart Printなら、"50"と"100"の間に:（コロン）を。（mark率が"50"の行数計算結果が"100"になるため）
                IDFValueUpperRangeString = ":";
                return;
            }

            if (curParamInfo.Name == "Rough Chart (Serial) Print")
            {
                IDFValueUpperRangeString = "(32 - " + IDFRecommendedMax + "(*)";
                return;
            }

            //イメージがWhite/Metal Chart Printでなく、Lowerが空白だったら、Upperの右にある数字はRecommendを表示する数値。
            if (IsIDFValueLowerTextBoxValidation)
            {
                // This branch runs while IsIDFValueLowerTextBoxValidation is true, and the label
                // then starts at 0 instead of the stored lower value.
                IDFValueUpperRangeString = "(" + 0 + " - " + IDFRecommendedMax + "(*)";
                return;
            }

            //イメージがWhite/Metal Chart Printでなく、Lowerがあり、数値がRecommendより小さかったら
            if (IDFValueLower < IDFRecommendedMax)
            {
                IDFValueUpperRangeString = "(" + IDFValueLower + " - " + IDFRecommendedMax + "(*)";
                return;
            }

            //・イメージがWhite/Metal Chart Printでなく、Lowerがあり、数値がRecommendの値と同じか、より大きかったら
            IDFValueUpperRangeString = "(" + IDFValueLower;
        }
        /// <summary>
        /// The width is clamped before the bounds move, so when the bound setters re-validate the
        /// width box the value is already in range. The interval bounds also come from the chart.
        /// </summary>
        private void cmbImgName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var curParamInfo = cmbImgName.SelectedValue as ParamInfo;

            if (curParamInfo == null)
            {
                return;
            }

            if (PaperWidth < curParamInfo.WidthMin || PaperWidth > curParamInfo.WidthMax)
            {
                PaperWidth = curParamInfo.Width;
            }

            PaperWidthMin = curParamInfo.WidthMin;
            PaperWidthMax = curParamInfo.WidthMax;
            IDFIntervalMin = curParamInfo.IntervalMin;
            IDFIntervalMax = curParamInfo.IntervalMax;

            DecideParameterRange();
            DecideEnableIDFValueWhiteMetal();

        }

        /// <summary>
        /// Banner media stays listed only for the plain Color ink set. The filter is applied each
        /// time the list opens, so it follows the current ink selection.
        /// </summary>
        private void cmbMediaType_DropDownOpened(object sender, EventArgs e)
        {
            if ((string)cmbInkNum.SelectedItem != InkSetColor)
            {
                cmbMediaType.Items.Filter = x =>
                {
                    var p = x as string;
                    return (!p.Equals("Banner"));
                };
            }
            else
            {
                cmbMediaType.Items.Filter = x =>
                {
                    var p = x as string;
                    return true;
                };
            }
        }

        private void cmbImgName_DropDownOpened(object sender, EventArgs e)
        {
            cmbImgName_Filtering_Rule();
        }

        /// <summary>
        /// The chart filter is reassigned here because assigning Filter refreshes the view. The
        /// lambdas read cmbPrintMode only when they are evaluated, so they do not refilter when the
        /// mode changes. Nothing happens while no chart is selected.
        /// </summary>
        private void cmbImgName_Filtering_Rule()
        {
            var ink = (string)cmbInkNum.SelectedItem;
            var curParamInfo = cmbImgName.SelectedValue as ParamInfo;

            if (curParamInfo == null)
            {
                return;
            }

            if (WhMsInkSets.Contains(ink))
            {
                cmbImgName.Items.Filter = x =>
                {
                    var p = x as ParamInfo;
                    return (((cmbPrintMode.SelectedItem as PrintMode)?.ValidCharts?.Contains(p.Path)) ?? true);
                };
            }
            else
            {
                cmbImgName.Items.Filter = x =>
                {
                    var p = x as ParamInfo;
                    if (!p.Name.Equals("White/Metal Chart Print"))
                    {
                        return (((cmbPrintMode.SelectedItem as PrintMode)?.ValidCharts?.Contains(p.Path)) ?? true);
                    }
                    else 
                    {
                        return false;
                    }



                };
            }
        }

        /// <summary>
        /// Sets the mark-rate limits and which fields are available for the selected chart and
        /// mode. It needs both to be selected and does nothing otherwise.
        /// </summary>
        private void DecideParameterRange()
        {
            if (cmbPrintMode.SelectedItem == null)
            {
                return;
            }

            //cmbImgNameが未選択だったら処理終了
            if (cmbImgName.SelectedItem == null)
            {
                return;
            }

            var curParamInfo = cmbImgName.SelectedItem as ParamInfo;
            var curPrintMode = cmbPrintMode.SelectedItem as PrintMode;

            if (curParamInfo.Name == "White/Metal Chart Print")
            {               
                // For the White/Metal chart both the maximum and the recommended value come from
                // the chart. For other charts the recommended value comes from the print mode.
                IDFValueMax = curParamInfo.IDFValueMax;

                IDFRecommendedMax = curParamInfo.IDFValueMax;

                // The upper text is filled in only while it is empty. For the White/Metal chart
                // the default is "100"; for other charts it is the mode's recommended value, such
                // as "80".
                if (String.IsNullOrEmpty(IDFValueUpperString))
                {
                    IDFValueUpperString = "100";
                }
            }
            else
            {
                IDFValueMax = curParamInfo.IDFValueMax;

                IDFRecommendedMax = curPrintMode.IDFValueRecommend;

                if (String.IsNullOrEmpty(IDFValueUpperString))
                {
                    IDFValueUpperString = curPrintMode.IDFValueRecommend.ToString();
                }
            }

            // The upper box is disabled for the White/Metal chart, but its text is kept. Since
            // IDFValueUpperString is not empty afterwards, createPrn's Rough and other-chart
            // layouts will include /R unless the user clears it.
            if (curParamInfo.Name == "White/Metal Chart Print")
            {
                IDFValueUpperEnable = false;
                IDFValueUpperRangeVisible = "Collapsed";
            }
            else
            {
                IDFValueUpperEnable = true;
                IDFValueUpperRangeVisible = "Visible";
            }

            // For Rough Chart (Serial) the lower and interval boxes are swapped for dummy boxes.
            // createPrn also leaves /L and /I out for that chart.
            if (curParamInfo.Name == "Rough Chart (Serial) Print")
            {
                IDFValueLowerTextBoxEnable = false;
                IDFIntervalTextBoxEnable = false;
                IDFValueLowerTextBoxVisible = "Hidden";
                IDFIntervalTextBoxVisible = "Hidden";
                IDFValueLowerDummyTextBoxVisible = "Visible";
                IDFIntervalDummyTextBoxVisible = "Visible";
            }
            else
            {
                IDFValueLowerTextBoxEnable = true;
                IDFIntervalTextBoxEnable = true;
                IDFValueLowerTextBoxVisible = "Visible";
                IDFIntervalTextBoxVisible = "Visible";
                IDFValueLowerDummyTextBoxVisible = "Hidden";
                IDFIntervalDummyTextBoxVisible = "Hidden";
            }
        }

        #region 文字列系

        /// <summary>
        /// The printer's folder under ExeDir, set on each printer change. createPrn uses it as the
        /// tool's working directory and to check which tool executable exists there.
        /// </summary>
        string toolExeDir;
        #endregion 文字列系
        #endregion

        #region ボタンイベントハンドラ

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            createPrn(false);
        }

        private void btnCreateAndPrint_Click(object sender, RoutedEventArgs e)
        {
            createPrn(true);
        }

        /// <summary>
        /// Builds the tool's argument string and output path, then runs DoProcess after the user
        /// confirms. withPrint only decides whether DocName holds the chart name or is empty.
        /// </summary>
        private void createPrn(bool withPrint)
        {
            string chartFuncValue;
            string queueValue;
            var printer = Printers[cmbPrinters.SelectedIndex];
            var pattern = (ParamInfo)cmbImgName.SelectedValue;
            var patterntype = Path.GetFileNameWithoutExtension(pattern.Path);
            // The raw text box text is used, not the bound properties, so text that failed
            // validation is still passed on as typed.
            var width = txtPaperWidth.Text;
            var idflower = txtIDFValueLower.Text;
            var interval = txtIDFInterval.Text;
            var comm = txtComment.Text;
            var idfwm = txtIDFValueWhiteMetal.Text;

            
            string outfile;
            string cmd;
            var idfupper = txtIDFValueUpper.Text;
            var ptype = cmbPrintMode.SelectedValue.ToString();

            string newVal;
            // /M optionがあったら、そっちをとるようにする。
            if (CommandLineParams.TryGetValue("/M", out newVal))
            {
                ptype = newVal;
            }

            if (CommandLineParams.TryGetValue("/C", out newVal))
            {
                comm = newVal;
            }


            if (CommandLineParams.TryGetValue("/F", out newVal))
            {
                idfwm = newVal;
            }
            
            if (CommandLineParams.TryGetValue("/N", out chartFuncValue))
            {
                // /Nの指定を受けたとき、/Nの引数を優先する。それがツールに渡される。
                pattern = Patterns.First(p => p.Path == chartFuncValue);
                patterntype = pattern.Path;
            }

            if (CommandLineParams.TryGetValue("/RL", out newVal))
            {
                // /RL overwrites the bound value. IDFValueRL then carries it into the /RL
                // argument, but only while the mode enables RL.
                IDFValueRL = int.Parse(newVal);
            }


            if (CommandLineParams.TryGetValue("/QUE", out queueValue))
            {
                printer = Printers.First(p => p.Name == queueValue);
            }

            // Backslashes are removed and double quotes escaped for the quoted /C argument: say
            // "hi"\ becomes say \"hi\".
            comm = comm.Replace("\\", "");
            comm = comm.Replace("\"", "\\\"");

            var folderName = (App.Current as App).GetFolderName(printer.Name);

            if (folderName == null)
            {
                return;
            }

            // The output folder is SaveDir plus the printer's folder name, and the file name is
            // added later. With /QUE, this follows the queue from the switch, not the combo.
            var outdir = Path.Combine(SaveDir, folderName);

            if (CmdToolVersion == CommandLineToolVersion.V1)
            {

                // V1 tools take different chart names. A chart other than these four ends the
                // method without running anything and without a message.
                switch (patterntype)
                {
                    case "Rough":
                        patterntype = "patch1";
                        break;
                    case "RoughS":
                        patterntype = "patch1_serial";
                        break;
                    case "Detail":
                        patterntype = "patch2";
                        break;
                    case "TextLine":
                        patterntype = "TextLine";
                        break;
                    default:
                        return;
                }

                // v1.xのファイル出力とコマンドライン引数の切り替え
                outfile = string.Format("{0}_{2}_m{1}_w{3}_s{4}_v{5}.prn", folderName, ptype, patterntype, width, idflower, interval);
                // The file name puts the chart before the mode. Folder P1, mode 123456, Detail
                // (patch2), width 30, lower 0 and interval 2 give P1_patch2_m123456_w30_s0_v2.prn.
                // The V1 command is positional, with the full output path and then the comment in
                // quotes.
                cmd = string.Format("{0} \"{1}\" {2} {3} {4} \"{5}\\{6}\" \"{7}\"", ptype, patterntype, width, idflower, interval, outdir, outfile, comm);
                Console.WriteLine("Root : v1.x Print\r\n");
            }
            else
            {//V2.0
                // V2 picks one of four layouts from two facts. An enabled white/metal field adds
                // /F and an _f part, and non-empty upper text adds /R and an _r part. The
                // White/Metal chart ignores both, and Rough Chart (Serial) drops /L, /I and the _s
                // and _v parts.
                if (pattern.Name == "White/Metal Chart Print")
                {
                    // 白/メタ用
                    outfile = string.Format("{0}_{2}_m{1}_w{3}_s{4}_v{5}.prn", folderName, ptype, patterntype, width, idflower, interval);
                    cmd = string.Format("/M {0} /N \"{1}\" /W {2} /L {3} /I {4} /O \"{5}\\{6}\"", ptype, patterntype, width, idflower, interval, outdir, outfile);
                    Console.WriteLine("Root : White/Metal Chart Print \r\n");
                }
                else if (pattern.Name == "Rough Chart (Serial) Print")
                {
                    // Rough Chart(Serial) 用

                    if ((!IDFValueWhiteMetalEnable) && string.IsNullOrEmpty(idfupper))
                    {
                        // mark率設定はいじらない。
                        outfile = string.Format("{0}_{2}_m{1}_w{3}.prn", folderName, ptype, patterntype, width);
                        cmd = string.Format("/M {0} /N \"{1}\" /W {2} /O \"{3}\\{4}\"", ptype, patterntype, width, outdir, outfile);
                        Console.WriteLine("Root : Rough Chart (Serial) Print1 \r\n");
                    }
                    else if (IDFValueWhiteMetalEnable && string.IsNullOrEmpty(idfupper))
                    {
                        // 白/メタだけ。
                        outfile = string.Format("{0}_{2}_m{1}_w{3}_f{4}.prn", folderName, ptype, patterntype, width, idfwm);
                        cmd = string.Format("/M {0} /N \"{1}\" /W {2} /O \"{3}\\{4}\" /F {5}", ptype, patterntype, width, outdir, outfile, idfwm);
                        Console.WriteLine("Root : Rough Chart (Serial) Print2 \r\n");
                    }
                    else if (!IDFValueWhiteMetalEnable && !string.IsNullOrEmpty(idfupper))
                    {
                        // mark上限設定だけ。
                        outfile = string.Format("{0}_{2}_m{1}_w{3}_r{4}.prn", folderName, ptype, patterntype, width, idfupper);
                        cmd = string.Format("/M {0} /N \"{1}\" /W {2} /O \"{3}\\{4}\" /R {5}", ptype, patterntype, width, outdir, outfile, idfupper);
                        Console.WriteLine("Root : Rough Chart (Serial) Print3 \r\n");
                    }
                    else
                    {
                        // 全部
                        outfile = string.Format("{0}_{2}_m{1}_w{3}_f{4}_r{5}.prn", folderName, ptype, patterntype, width, idfwm, idfupper);
                        cmd = string.Format("/M {0} /N \"{1}\" /W {2} /O \"{3}\\{4}\" /F {5} /R {6}", ptype, patterntype, width, outdir, outfile, idfwm, idfupper);
                        Console.WriteLine("Root : Rough Chart (Serial) Print4 \r\n");
                    }
                }
                else
                {
                    // imgcurveが空白以外

                    if ((!IDFValueWhiteMetalEnable) && string.IsNullOrEmpty(idfupper))
                    {
                        // mark率設定はいじらない。
                        outfile = string.Format("{0}_{2}_m{1}_w{3}_s{4}_v{5}.prn", folderName, ptype, patterntype, width, idflower, interval);
                        // With folder P1, mode 123456, Detail, width 30, lower 0, interval 2,
                        // white/metal 50 and upper 80, the fourth layout below gives
                        // P1_Detail_m123456_w30_s0_v2_f50_r80.prn.
                        cmd = string.Format("/M {0} /N \"{1}\" /W {2} /L {3} /I {4} /O \"{5}\\{6}\"", ptype, patterntype, width, idflower, interval, outdir, outfile);
                        Console.WriteLine("Root : Other Print1\r\n");
                    }
                    else if (IDFValueWhiteMetalEnable && string.IsNullOrEmpty(idfupper))
                    {
                        // 白/メタだけ。
                        outfile = string.Format("{0}_{2}_m{1}_w{3}_s{4}_v{5}_f{6}.prn", folderName, ptype, patterntype, width, idflower, interval, idfwm);
                        cmd = string.Format("/M {0} /N \"{1}\" /W {2} /L {3} /I {4} /O \"{5}\\{6}\" /F {7}", ptype, patterntype, width, idflower, interval, outdir, outfile, idfwm);
                        Console.WriteLine("Root : Other Print2\r\n");
                    }
                    else if (!IDFValueWhiteMetalEnable && !string.IsNullOrEmpty(idfupper))
                    {
                        // mark上限設定だけ。
                        outfile = string.Format("{0}_{2}_m{1}_w{3}_s{4}_v{5}_r{6}.prn", folderName, ptype, patterntype, width, idflower, interval, idfupper);
                        cmd = string.Format("/M {0} /N \"{1}\" /W {2} /L {3} /I {4} /O \"{5}\\{6}\" /R {7}", ptype, patterntype, width, idflower, interval, outdir, outfile, idfupper);
                        Console.WriteLine("Root : Other Print3\r\n");
                    }
                    else
                    {
                        // 全部
                        outfile = string.Format("{0}_{2}_m{1}_w{3}_s{4}_v{5}_f{6}_r{7}.prn", folderName, ptype, patterntype, width, idflower, interval, idfwm, idfupper);
                        cmd = string.Format("/M {0} /N \"{1}\" /W {2} /L {3} /I {4} /O \"{5}\\{6}\" /F {7} /R {8}", ptype, patterntype, width, idflower, interval, outdir, outfile, idfwm, idfupper);
                        Console.WriteLine("Root : Other Print4 \r\n");
                    }
                }
            }
            Console.WriteLine("prn File :" + outfile);

            ChildProcessArg arg = new ChildProcessArg();
            arg.Dir = toolExeDir;
            
            arg.Cmd = (App.Current as App).toolExe;

            // If App.toolExe is not in the printer folder, the V1 tool's name is used instead. Its
            // existence is not checked here.
            if (!File.Exists(Path.Combine(toolExeDir, (App.Current as App).toolExe)))
            {
                arg.Cmd = (App.Current as App).v1xToolExe;
            }

            // Optional V2 arguments are added in a fixed order: /C (even an empty "" when there is
            // no comment), /RL, /AQ and /CS, then /NJL last. The existing note explains why /NJL
            // must be last.
            if (CmdToolVersion != CommandLineToolVersion.V1)
            {
                if (!String.IsNullOrEmpty(comm))
                {
                    arg.Arg = cmd + " /C \"" + comm + "\"";                }
                else
                {
                    arg.Arg = cmd + " /C \"\"";
                }

                if (IsIDFValueRLEnabled)
                {
                    arg.Arg = arg.Arg + $" /RL {IDFValueRL}";
                }

                if (AdvancedQualityVisibility != Visibility.Collapsed)
                {
                    arg.Arg = arg.Arg + $" /AQ {AdvancedQuality}";
                }

                if (CRSpeedVisibility != Visibility.Collapsed)
                {
                    // CRSpeedVisibility is only Visible when CRSpeedItems has items, and CRSpeed
                    // is set from them in the constructor.
                    arg.Arg = arg.Arg + $" /CS {CRSpeed.ModeValue}";
                }

                string newParam;
                if (CommandLineParams.TryGetValue("/NJL", out newParam))
                {
                    // v1.1xはNJLは2個目から受けないと解釈できないので、/NJLは他のオプションを指定された後に戻す。
                    arg.Arg = arg.Arg + " /NJL " + newParam;
                }
            }
            else
            {
                arg.Arg = cmd;
            }

            // The tool receives the queue's FullName, not the PrinterName text shown for /PN.
            arg.PrinterName = printer.FullName;

            // An empty DocName is all that separates Create from Create & Print when calling
            // PrintIDFChart.
            arg.DocName = withPrint ? pattern.Name : "";

            arg.OutputFileName = Path.Combine(outdir, outfile);


            // Nothing runs unless the user answers OK. Cancel leaves the form as it is.
            if (MessageBox.Show(Properties.Resources.StartProcessWarning, (App.Current as App).AppTitle, MessageBoxButton.OKCancel) == MessageBoxResult.OK )
            {
                DoProcess(Properties.Resources.ProcessingMessage, arg);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            App.Current.Shutdown();
        }

        /// <summary>
        /// Every close request on this window is canceled, so it stays open. The app ends through
        /// btnExit_Click, which calls Application.Shutdown.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Sends an existing prn file from the printer's output folder to the selected queue. The
        /// folder is created first so the open dialog can start there. The window is disabled while
        /// the send runs on a worker thread.
        /// </summary>
        async private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            string saveDir;
            var printer = Printers[cmbPrinters.SelectedIndex];

            var folderName = (App.Current as App).GetFolderName(printer.Name);

            if (folderName == null)
            {
                return;
            }

            saveDir = Path.Combine(SaveDir, folderName);

            if (!Directory.Exists(saveDir))
            {
                Directory.CreateDirectory(saveDir);
            }

            OpenFileDialog ofd = new OpenFileDialog()
            {
                FileName = "",
                DefaultExt = ".prn",
                Filter = "Prn Files (.prn)|*.prn",
                InitialDirectory = saveDir,
                ShowReadOnly = true
            };
            // ダイアログの表示
            int ResultSendFileToPrinter = 1;

            if (ofd.ShowDialog().Value == true)
            {
                String strPrnFileName = ofd.FileName;

                String strPrinter = Printers[cmbPrinters.SelectedIndex].Name;

                string strDocumentName = ofd.SafeFileName;
                if(MessageBox.Show("It may take a little while. Are you sure?", (App.Current as App).AppTitle, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }

                this.IsEnabled = false;

                var prog = new ProgressDialog();
                prog.Owner = App.Current.MainWindow;
                prog.Show();
                prog.Description = "Now processing. \nWait for a while. ";

                // SendFileToPrinter runs off the UI thread. Its result is read only after the
                // await, back on the UI thread. Any non-zero result is shown as an error code.
                await Task.Run(() =>
                {
                    using (var fw = new IDFWrapper())
                    {
                        ResultSendFileToPrinter = fw.SendFileToPrinter(strPrinter, strPrnFileName, strDocumentName);
                    }

                });

                prog.canClose = true;
                prog.Close();
                this.IsEnabled = true;

                if (ResultSendFileToPrinter != 0)
                {
                    MessageBox.Show("An error occured. [" + ResultSendFileToPrinter + "]", (App.Current as App).AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Runs the tool through IDFWrapper.PrintIDFChart on a worker thread while the window is
        /// disabled and a progress dialog is shown. Because the method is async void, callers
        /// cannot await it or see exceptions from it.
        /// </summary>
        public async void DoProcess(string msgtxt, ChildProcessArg arg)
        {
            this.IsEnabled = false;

            var prog = new ProgressDialog();
            prog.Owner = App.Current.MainWindow;
            prog.Show();
            prog.Description = msgtxt;

            int result = 0;
            await Task.Run(() =>
            {
                using (var fw = new IDFWrapper())
                {
                    result = fw.PrintIDFChart(arg.Dir, arg.Cmd, arg.Arg, arg.PrinterName, arg.DocName, arg.OutputFileName);
                }

                // Deletion happens inside the worker task, even when the tool returned an error. A
                // failed delete is ignored, as the existing note says.
                if (RemovePrnAfterPrint)
                {
                    try
                    {
                        System.IO.File.Delete(arg.OutputFileName);
                    }
                    catch (Exception)
                    {
                        // ファイル削除できなくてもソフトコントロールと関係ないので無視する。
                    }
                }

            });

            prog.canClose = true;
            prog.Close();
            this.IsEnabled = true;

            if (result != 0)
            {
                MessageBox.Show("An error occured. [" + result + "]", (App.Current as App).AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
 
        /// <summary>
        /// Sends the already-built OutputFileName straight to the queue with RawPrinterHelper,
        /// without running the tool. The window handling is the same as in DoProcess.
        /// </summary>
        async public void DoProcess2(string msgtxt, ChildProcessArg arg)
        {
            this.IsEnabled = false;

            var prog = new ProgressDialog();
            prog.Owner = App.Current.MainWindow;
            prog.Show();
            prog.Description = msgtxt;

            int result = 0;
            await System.Threading.Tasks.Task.Run(() =>
            {
                if (!RawPrinterHelper.SendFileToPrinter(arg.PrinterName, arg.DocName, arg.OutputFileName))
                {
                    // Any failure reported by the raw send gives the wrapper's send error code.
                    result = IDFWrapper.SendError;
                }
            });

            prog.canClose = true;
            prog.Close();
            this.IsEnabled = true;

            if (result != 0)
            {
                MessageBox.Show("An error occured. [" + result + "]", (App.Current as App).AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied out of the event only by the null check. PropertyChanged is raised
        /// on the calling thread, which for these setters is the UI thread.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region PRINTER_INFO_2
        /// <summary>
        /// Mirrors the Win32 PRINTER_INFO_2 layout field for field. Sequential layout and
        /// CharSet.Auto let PtrToStructure read the buffer that GetPrinter fills at level 2.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PRINTER_INFO_2
        {
            public string pServerName;        //pPrinterNameのプリンタを管理しているサーバ名
            public string pPrinterName;       //プリンタ名 
            public string pShareName;         //共有名
            public string pPortName;          //プリンタポート名
            public string pDriverName;        //ドライバ名
            public string pComment;           //プリンタドライバのコメント
            public string pLocation;
            public IntPtr pDevMode;
            public string pSepFile;
            public string pPrintProcessor;
            public string pDatatype;          // 標準印刷データ形式
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;               // プリンタのステータス
            public uint cJobs;
            public uint AveragePPM;
        }

        /// <summary>
        /// The third argument is passed as IntPtr.Zero, so the printer is opened with default
        /// access and data type.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool OpenPrinter(
            string pPrinterName,        // Printer Name
            out IntPtr hPrinter,        // pHandle to the Printer
            IntPtr pDefault		    	// Default Value for the Printer
            );

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetPrinter(
                    IntPtr hPrinter,        // Handle to the printer object
                    int dwLevel,            // Return information
                    IntPtr pPrinter,        // Pointer to buffer
                    int cbBuf,              // Size of buffer
            out int pcbNeeded               // Pointer to bytes received or 0
            );

        /// <summary>
        /// Reads level-2 information for a named printer. An open failure throws Win32Exception
        /// with the system error code. The handle is always closed and the buffer freed in finally,
        /// even after a failure.
        /// </summary>
        public static PRINTER_INFO_2 GetPrinterInfo(string printerName)
        {
            IntPtr hPrinter;

            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            IntPtr pPrinterInfo2 = IntPtr.Zero;
            try
            {
                int size;

                // The first call passes no buffer only to learn the needed size in bytes. Its
                // return value is ignored, and a size of zero or less means the query failed.
                GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out size);
                if (size <= 0)
                {
                    throw new Exception("失敗しました。");
                }

                pPrinterInfo2 = Marshal.AllocHGlobal(size);

                if (!GetPrinter(hPrinter, 2, pPrinterInfo2, size, out size))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // PtrToStructure copies the string fields into managed strings before the finally
                // block frees the buffer.
                return (PRINTER_INFO_2)Marshal.PtrToStructure(pPrinterInfo2, typeof(PRINTER_INFO_2));

            }
            finally
            {
                ClosePrinter(hPrinter);
                // FreeHGlobal is also reached when allocation never happened. pPrinterInfo2 is
                // still IntPtr.Zero then, which FreeHGlobal ignores.
                Marshal.FreeHGlobal(pPrinterInfo2);
            }

        }
        #endregion
    }
}
