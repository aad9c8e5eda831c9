// Stand-in for the Xceed WPF toolkit's wizard: a Wizard that shows one WizardPage at a time with
// Back, Next and Finish buttons, and the cancellable routed event arguments of its Next and
// Previous events.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Core;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit.Core
{
    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);

    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public CancelRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        /// <summary>Set by a handler to keep the wizard on its page.</summary>
        public bool Cancel { get; set; }
    }
}

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Holds its pages as items and shows CurrentPage. Next goes to the page's NextPage, or else to
    /// the item after it; Back to its PreviousPage, or else to the item before it. Next and
    /// Previous are raised first, and a handler that sets Cancel keeps the current page.
    /// </summary>
    public class Wizard : ItemsControl
    {
        public static readonly RoutedCommand BackCommand = new RoutedCommand("Back", typeof(Wizard));
        public static readonly RoutedCommand NextCommand = new RoutedCommand("Next", typeof(Wizard));
        public static readonly RoutedCommand FinishCommand = new RoutedCommand("Finish", typeof(Wizard));

        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(nameof(CurrentPage), typeof(WizardPage), typeof(Wizard),
            new PropertyMetadata(null, (d, e) => CommandManager.InvalidateRequerySuggested()));

        public static readonly RoutedEvent NextEvent = EventManager.RegisterRoutedEvent(nameof(Next), RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));
        public static readonly RoutedEvent PreviousEvent = EventManager.RegisterRoutedEvent(nameof(Previous), RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));
        public static readonly RoutedEvent FinishEvent = EventManager.RegisterRoutedEvent(nameof(Finish), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public Wizard()
        {
            CommandBindings.Add(new CommandBinding(BackCommand, (s, e) => Move(PreviousEvent, PageBefore), (s, e) => e.CanExecute = CurrentPage != null && CurrentPage.CanSelectPreviousPage && PageBefore() != null));
            CommandBindings.Add(new CommandBinding(NextCommand, (s, e) => Move(NextEvent, PageAfter), (s, e) => e.CanExecute = CurrentPage != null && CurrentPage.CanSelectNextPage && PageAfter() != null));
            // In this stub, Finish only raises the Finish event. Xceed's Wizard by default also
            // closes its window on Finish (FinishButtonClosesWindow), and it offers Cancel and
            // Help buttons that this stub lacks.
            CommandBindings.Add(new CommandBinding(FinishCommand, (s, e) => RaiseEvent(new RoutedEventArgs(FinishEvent, this)), (s, e) => e.CanExecute = CurrentPage != null && CurrentPage.CanFinish));
        }

        public WizardPage CurrentPage
        {
            get => (WizardPage)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        public event CancelRoutedEventHandler Next { add => AddHandler(NextEvent, value); remove => RemoveHandler(NextEvent, value); }
        public event CancelRoutedEventHandler Previous { add => AddHandler(PreviousEvent, value); remove => RemoveHandler(PreviousEvent, value); }
        public event RoutedEventHandler Finish { add => AddHandler(FinishEvent, value); remove => RemoveHandler(FinishEvent, value); }

        private WizardPage PageAfter()
        {
            int index = Items.IndexOf(CurrentPage);
            return CurrentPage.NextPage ?? (index >= 0 && index + 1 < Items.Count ? Items[index + 1] as WizardPage : null);
        }

        private WizardPage PageBefore()
        {
            int index = Items.IndexOf(CurrentPage);
            return CurrentPage.PreviousPage ?? (index > 0 ? Items[index - 1] as WizardPage : null);
        }

        /// <summary>The target page is looked up after the event, so a handler may redirect it.</summary>
        private void Move(RoutedEvent routedEvent, System.Func<WizardPage> target)
        {
            CancelRoutedEventArgs args = new CancelRoutedEventArgs(routedEvent, this);
            RaiseEvent(args);
            if (!args.Cancel && target() is WizardPage page)
                CurrentPage = page;
        }
    }

    public class WizardPage : ContentControl
    {
        private static readonly PropertyChangedCallback Requery = (d, e) => CommandManager.InvalidateRequerySuggested();

        public static readonly DependencyProperty NextPageProperty = DependencyProperty.Register(nameof(NextPage), typeof(WizardPage), typeof(WizardPage), new PropertyMetadata(null, Requery));
        public static readonly DependencyProperty PreviousPageProperty = DependencyProperty.Register(nameof(PreviousPage), typeof(WizardPage), typeof(WizardPage), new PropertyMetadata(null, Requery));
        public static readonly DependencyProperty CanSelectNextPageProperty = DependencyProperty.Register(nameof(CanSelectNextPage), typeof(bool), typeof(WizardPage), new PropertyMetadata(true, Requery));
        public static readonly DependencyProperty CanSelectPreviousPageProperty = DependencyProperty.Register(nameof(CanSelectPreviousPage), typeof(bool), typeof(WizardPage), new PropertyMetadata(true, Requery));
        public static readonly DependencyProperty CanFinishProperty = DependencyProperty.Register(nameof(CanFinish), typeof(bool), typeof(WizardPage), new PropertyMetadata(false, Requery));

        public WizardPage NextPage { get => (WizardPage)GetValue(NextPageProperty); set => SetValue(NextPageProperty, value); }
        public WizardPage PreviousPage { get => (WizardPage)GetValue(PreviousPageProperty); set => SetValue(PreviousPageProperty, value); }
        public bool CanSelectNextPage { get => (bool)GetValue(CanSelectNextPageProperty); set => SetValue(CanSelectNextPageProperty, value); }
        public bool CanSelectPreviousPage { get => (bool)GetValue(CanSelectPreviousPageProperty); set => SetValue(CanSelectPreviousPageProperty, value); }
        public bool CanFinish { get => (bool)GetValue(CanFinishProperty); set => SetValue(CanFinishProperty, value); }
    }
}
