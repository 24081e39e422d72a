// Stand-in for Telerik UI for WinForms (not served by any registry): the wizard (a header, the
// content panel of the selected page, and Back/Next/Finish/Cancel/Help buttons) and the localization
// providers that give the button texts.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Telerik.WinControls.Localization;

namespace Telerik.WinControls.Localization
{
    /// <summary>The provider in use for one kind of control.</summary>
    public abstract class LocalizationProvider<T> where T : LocalizationProvider<T>, new()
    {
        private static T _current;

        public static T CurrentProvider
        {
            get => _current ??= new T();
            set { _current = value; CurrentProviderChanged?.Invoke(null, EventArgs.Empty); }
        }

        /// <summary>Lets the controls already made take the new texts.</summary>
        internal static event EventHandler CurrentProviderChanged;

        public abstract string GetLocalizedString(string id);
    }
}

namespace Telerik.WinControls.UI
{
    public static class RadWizardStringId
    {
        public const string BackButtonText = "BackButtonText";
        public const string NextButtonText = "NextButtonText";
        public const string CancelButtonText = "CancelButtonText";
        public const string FinishButtonText = "FinishButtonText";
        public const string HelpButtonText = "HelpButtonText";
    }

    public class RadWizardLocalizationProvider : LocalizationProvider<RadWizardLocalizationProvider>
    {
        public override string GetLocalizedString(string id) => id switch
        {
            RadWizardStringId.BackButtonText => "< Back",
            RadWizardStringId.NextButtonText => "Next >",
            RadWizardStringId.CancelButtonText => "Cancel",
            RadWizardStringId.FinishButtonText => "Finish",
            RadWizardStringId.HelpButtonText => "Help",
            _ => "",
        };
    }

    public class WizardPage : LightVisualElement
    {
        public Panel ContentArea { get; set; }
        public string Header { get; set; } = "";
        public string Title { get; set; } = "";
    }

    public class WizardWelcomePage : WizardPage { }
    public class WizardCompletionPage : WizardPage { }

    public class WizardPageCollection : Collection<WizardPage>
    {
        private readonly RadWizard _owner;
        internal WizardPageCollection(RadWizard owner) { _owner = owner; }

        protected override void InsertItem(int index, WizardPage item)
        {
            base.InsertItem(index, item);
            _owner.PagesChanged();
        }
    }

    public class WizardCancelEventArgs : CancelEventArgs
    {
        internal WizardCancelEventArgs(WizardPage nextPage) { NextPage = nextPage; }
        internal WizardPage NextPage { get; }
    }

    public delegate void WizardCancelEventHandler(object sender, WizardCancelEventArgs e);

    public class SelectedPageChangedEventArgs : EventArgs
    {
        internal SelectedPageChangedEventArgs(WizardPage selectedPage) { SelectedPage = selectedPage; }
        public WizardPage SelectedPage { get; }
    }

    public delegate void SelectedPageChangedEventHandler(object sender, SelectedPageChangedEventArgs e);

    /// <summary>
    /// This stub has no Mode property and always builds the same header, content and button-row
    /// layout. Telerik's RadWizard can switch between its Wizard97 and Aero layouts.
    /// </summary>
    public class RadWizard : RadControl
    {
        private readonly Panel _header = new Panel { Dock = DockStyle.Top, Height = 56, BackColor = Color.White };
        private readonly Label _title = new Label { AutoSize = false, Dock = DockStyle.Fill, Font = new Font(Control.DefaultFont, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0) };
        private readonly PictureBox _icon = new PictureBox { Dock = DockStyle.Right, Width = 56, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly FlowLayoutPanel _commands = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
        /// <summary>
        /// Help is a plain link label here and has no HelpButton element. Telerik's RadWizard
        /// exposes HelpButton as an element alongside the other command buttons.
        /// </summary>
        private readonly LinkLabel _help = new LinkLabel { AutoSize = true, Margin = new Padding(8, 10, 8, 0) };
        private readonly Dictionary<RadButtonElement, Button> _buttons = new Dictionary<RadButtonElement, Button>();
        private readonly HashSet<Control> _own = new HashSet<Control>();
        private readonly HashSet<RadButtonElement> _textSetByCaller = new HashSet<RadButtonElement>();
        private bool _localizing;
        private WizardPage _selected;

        public RadWizard()
        {
            Pages = new WizardPageCollection(this);
            CancelButton = AddButton(() => Cancel?.Invoke(this, EventArgs.Empty));
            FinishButton = AddButton(() => Finish?.Invoke(this, EventArgs.Empty));
            NextButton = AddButton(SelectNextPage);
            BackButton = AddButton(SelectPreviousPage);
            Localize(this, EventArgs.Empty);
            LocalizationProvider<RadWizardLocalizationProvider>.CurrentProviderChanged += Localize;
            _help.LinkClicked += (s, e) => Help?.Invoke(this, EventArgs.Empty);
            _commands.Controls.Add(_help);
            _header.Controls.Add(_title);
            _header.Controls.Add(_icon);
            foreach (var c in new Control[] { _header, _commands }) { _own.Add(c); Controls.Add(c); }
        }

        private RadButtonElement AddButton(Action click)
        {
            var el = new RadButtonElement { Host = this };
            var b = new Button { AutoSize = true, MinimumSize = new Size(85, 28), Margin = new Padding(4) };
            b.Click += (s, e) => click();
            _buttons[el] = b;
            _commands.Controls.Add(b);
            return el;
        }

        /// <summary>Takes the button texts from the current provider, except those the caller set.</summary>
        private void Localize(object sender, EventArgs e)
        {
            var loc = LocalizationProvider<RadWizardLocalizationProvider>.CurrentProvider;
            _localizing = true;
            try
            {
                foreach (var (el, id) in new[] { (CancelButton, RadWizardStringId.CancelButtonText), (FinishButton, RadWizardStringId.FinishButtonText), (NextButton, RadWizardStringId.NextButtonText), (BackButton, RadWizardStringId.BackButtonText) })
                    if (!_textSetByCaller.Contains(el)) el.Text = loc.GetLocalizedString(id);
                _help.Text = TextPrimitiveUtils.HtmlText.ToPlain(loc.GetLocalizedString(RadWizardStringId.HelpButtonText));
            }
            finally { _localizing = false; }
        }

        public WizardPageCollection Pages { get; }
        public WizardWelcomePage WelcomePage { get; set; }
        public WizardCompletionPage CompletionPage { get; set; }
        public RadButtonElement BackButton { get; }
        public RadButtonElement NextButton { get; }
        public RadButtonElement FinishButton { get; }
        public RadButtonElement CancelButton { get; }
        public Image PageHeaderIcon { get => _icon.Image; set => _icon.Image = value; }

        public event WizardCancelEventHandler Next;
        public event WizardCancelEventHandler Previous;
        public event EventHandler Finish;
        public event EventHandler Cancel;
        public event EventHandler Help;
        public event SelectedPageChangedEventHandler SelectedPageChanged;

        public WizardPage SelectedPage
        {
            get => _selected;
            set
            {
                if (value == null || value == _selected) return;
                _selected = value;
                ShowSelected();
                SelectedPageChanged?.Invoke(this, new SelectedPageChangedEventArgs(value));
            }
        }

        private void SelectNextPage()
        {
            int i = Pages.IndexOf(_selected);
            var next = i >= 0 && i + 1 < Pages.Count ? Pages[i + 1] : null;
            var e = new WizardCancelEventArgs(next);
            Next?.Invoke(this, e);
            if (!e.Cancel && e.NextPage != null) SelectedPage = e.NextPage;
        }

        private void SelectPreviousPage()
        {
            int i = Pages.IndexOf(_selected);
            var prev = i > 0 ? Pages[i - 1] : null;
            var e = new WizardCancelEventArgs(prev);
            Previous?.Invoke(this, e);
            if (!e.Cancel && e.NextPage != null) SelectedPage = e.NextPage;
        }

        internal void PagesChanged()
        {
            if (_selected == null && Pages.Count > 0) { _selected = WelcomePage ?? Pages[0]; }
            ShowSelected();
        }

        private void ShowSelected()
        {
            foreach (var p in Pages)
                if (p.ContentArea != null) p.ContentArea.Visible = p == _selected;
            if (_selected?.ContentArea != null) _selected.ContentArea.BringToFront();
            _title.Text = _selected == null ? "" : string.IsNullOrEmpty(_selected.Title) ? _selected.Header : _selected.Title;
            bool last = _selected != null && (_selected == CompletionPage || Pages.IndexOf(_selected) == Pages.Count - 1);
            _buttons[FinishButton].Visible = last && FinishButton.Visibility == ElementVisibility.Visible;
            _buttons[NextButton].Visible = !last && NextButton.Visibility == ElementVisibility.Visible;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (_own.Contains(e.Control)) return;
            e.Control.Dock = DockStyle.Fill;
            e.Control.BringToFront();
            ShowSelected();
        }

        internal override void OnElementChanged(RadElement element, string property)
        {
            if (element is RadButtonElement be && _buttons.TryGetValue(be, out var b))
            {
                if (property == "Text" && !_localizing) _textSetByCaller.Add(be);
                if (property == "Visibility") ShowSelected();
                if (property == "Visibility" && be != NextButton && be != FinishButton) b.Visible = be.Visibility == ElementVisibility.Visible;
                else if (property != "Visibility") ButtonMapping.Apply(b, be, element, property);
                return;
            }
            base.OnElementChanged(element, property);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) LocalizationProvider<RadWizardLocalizationProvider>.CurrentProviderChanged -= Localize;
            base.Dispose(disposing);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (_selected == null && Pages.Count > 0) SelectedPage = WelcomePage ?? Pages[0];
            else ShowSelected();
        }
    }
}
