/*
 * Drives the main viewer window: it restores and saves window layout and user settings, picks a
 * template directory, and runs the load pipeline that turns selected sources into a navigation
 * tree. Choosing a navigation node fills whichever of three tabs is active: source text blocks,
 * which are filtered on a background task; a flattened data tree with keyboard expand and
 * collapse; or a merged values table that sorts numbers inside text by value. Long work runs as
 * chained tasks that report through shared StateObjects shown in the progress list. Results are
 * handed back to the UI thread through the dispatcher or a UI-scheduled continuation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using TextUtils;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;

namespace OTLoV
{
  public partial class MainWindow : Window
  {

    #region Setting_Constants
    /// <summary>
    /// Sets the filter progress timer's tick period (100 ms); the idle-tick count in
    /// timer_Filter_Progress_Tick is measured in these ticks.
    /// </summary>
    public static readonly TimeSpan Setting_UIUpdateInterval = new TimeSpan(0, 0, 0, 0, 100);
    /// <summary>
    /// How long a skipped-file ErrorTracker is passed to stay visible in the progress list.
    /// </summary>
    public static readonly TimeSpan Setting_UIHideError = new TimeSpan(0, 0, 0, 5);


    public static readonly Color Setting_DefaultBackgroundColor = Colors.Transparent;
    public static readonly Color Setting_DefaultForegroundColor = System.Windows.SystemColors.ControlTextColor;
    /// <summary>
    /// These static brushes are frozen in InitUISettings, which makes them read-only and usable
    /// from any thread.
    /// </summary>
    public static readonly Brush Setting_DefaultBackground = new SolidColorBrush(Setting_DefaultBackgroundColor);
    public static readonly Brush Setting_DefaultForeground = new SolidColorBrush(Setting_DefaultForegroundColor);

    public const int Setting_LimitSourceTo = 10000;
    public const int Setting_LimitNodeTo = 1000;
    public const int Setting_LimitFilesTo = 100;
    #endregion
    #region Constants
    public const int TreeIndentationWidth = 18;
    #endregion

    #region Fields
    /// <summary>
    /// Owns templates and loaded items, and is the single target of the Test, Load and Process
    /// steps in Load_Executed.
    /// </summary>
    private Library _Library;
    private mvNavTree_Collection _Navigation_Tree;
    /// <summary>
    /// Backs Source_List; its Pattern and StartProcessing drive the text filter and its FilterState
    /// feeds the progress bar.
    /// </summary>
    private Source_Representation _Source_Rep;

    /// <summary>
    /// Last source selection from LoadWindow, passed back to it so the dialog reopens with the same
    /// choice.
    /// </summary>
    private List<string> _SelectedSource;
    private List<string> _FavoriteFolders;

    private DispatcherTimer timer_Filter_Progress;
    /// <summary>
    /// Shared list of progress and error trackers bound to Progress_List; items are added on the UI
    /// thread.
    /// </summary>
    private Trackers _Progress = new Trackers(System.Windows.Application.Current.Dispatcher);

    private readonly string _ApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
    #endregion

    #region Window-related
    public MainWindow()
    {
      // Any startup failure is shown in a message box rather than ending the process, so the
      // window can open only partly initialised.
      try
      {
        InitializeComponent();
        // Settings are upgraded before anything reads them, so the layout and template path below
        // see the carried-over values.
        InitUpgradeSettings();
        InitUISettings();
        InitLibrary();
        InitFilter();

        //Load list of folders
        if (Properties.Settings.Default.FavoriteFolders != null)
          _FavoriteFolders = Properties.Settings.Default.FavoriteFolders.Cast<string>().ToList();

        Progress_List.ItemsSource = _Progress;
      }
      catch (Exception e)
      {
        MessageBox.Show(e.ToString(), "Exception occured during OTLoV startup");
      }
    }

    private void InitUpgradeSettings()
    {
      //Update version settings
      if (Properties.Settings.Default.UpgradeRequired)
      {
        // Runs only while UpgradeRequired is set: it pulls values from the earlier settings store,
        // then clears the flag and saves so the upgrade happens once.
        Properties.Settings.Default.Upgrade();
        Properties.Settings.Default.UpgradeRequired = false;
        Properties.Settings.Default.Save();
      }
    }

    private string _Window_Header = "OTLoV";
    private void InitUISettings()
    {
      if (Setting_DefaultBackground.CanFreeze) Setting_DefaultBackground.Freeze();
      if (Setting_DefaultForeground.CanFreeze) Setting_DefaultForeground.Freeze();

      var ver = Assembly.GetExecutingAssembly().GetName().Version;
      _Window_Header = "OTLoV v" + ver.Major + "." + ver.Minor + "." + ver.Build + "-" + ver.Revision;
      Title = _Window_Header;

      double TemplateWidth = Properties.Settings.Default.TemplateWidth;
      double FormWidth = Properties.Settings.Default.FormWidth;
      //Load position
      Width = Properties.Settings.Default.FormWidth;
      Height = Properties.Settings.Default.FormHeight;
      Top = Properties.Settings.Default.FormTop;
      Left = Properties.Settings.Default.FormLeft;
      // Position is applied before the maximized state, so a maximized window still has normal
      // bounds to return to.
      WindowState = Properties.Settings.Default.FormMaximized ? WindowState.Maximized : WindowState.Normal;

      //Load column width
      Grid_Main.ColumnDefinitions[0].Width = new GridLength(TemplateWidth, GridUnitType.Star);

    }

    private void InitLibrary()
    {
      _Library = new Library();

      //Choose template library
      string CurrentBest = _ApplicationPath;
      // Candidates are tried in this order: the saved path, a Templates folder beside the
      // executable, a Templates folder two levels up, then the executable folder itself.
      List<string> alternatives = new List<string>() {
                Properties.Settings.Default.PathTemplate,
                Path.Combine(_ApplicationPath, "Templates\\"),
                Path.GetFullPath(Path.Combine( _ApplicationPath, "..\\..\\Templates\\")),
                _ApplicationPath
            };
      foreach (string PathAlt in alternatives)
        if (Directory.Exists(PathAlt))
        {
          // A directory that fails to load is ignored; the loop stops at the first existing
          // directory that yields at least one template.
          try { _Library.Templates.Path = PathAlt; }
          catch { }
          if (_Library.Templates.Count > 0) { CurrentBest = PathAlt; break; }
        }
      // If no candidate produced templates, CurrentBest is still the application folder, and that
      // is what gets stored as the template path.
      if (CurrentBest.Length > 0)
      {
        Properties.Settings.Default.PathTemplate = Path.GetFullPath(CurrentBest);
        Properties.Settings.Default.Save();
      }

      // Skipped-item notices come from library work and are forwarded to the progress list by
      // TrapLibrarySkippedItem.
      _Library.OnItemSkipped += TrapLibrarySkippedItem;
      //Text update
      UpdateLibraryInformation();
    }

    private void InitFilter()
    {
      _Source_Rep = new Source_Representation(this.Dispatcher);
      // The timer is started only after a filter pass has been launched, and stops itself once
      // filtering has stayed idle.
      timer_Filter_Progress = new DispatcherTimer() { Interval = Setting_UIUpdateInterval };
      timer_Filter_Progress.Tick += timer_Filter_Progress_Tick;
      Source_List.ItemsSource = _Source_Rep;
      Source_Adorner.DataContext = _Source_Rep;
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Outstanding library work is cancelled before the settings are written.
      if (_Library.WorkInProgress) _Library.Cancel();

      //Store column width
      double TemplateWidth = Grid_Main.ColumnDefinitions[0].ActualWidth;
      double TotalWidth = Grid_Main.ActualWidth;
      //Store margins and size
      Properties.Settings.Default.FormMaximized = (this.WindowState == WindowState.Maximized);
      // RestoreBounds holds the normal-state bounds, so a window closed while maximized still
      // stores a usable normal size and position.
      Properties.Settings.Default.FormHeight = this.RestoreBounds.Height;
      Properties.Settings.Default.FormWidth = this.RestoreBounds.Width;
      Properties.Settings.Default.FormLeft = this.RestoreBounds.Left;
      Properties.Settings.Default.FormTop = this.RestoreBounds.Top;

      SaveFavoritePaths();

      // Stores the template column as a star weight relative to the rest of the grid less 5; for
      // example 300 out of 905 gives 300 / 600 = 0.5, which InitUISettings applies again as the
      // column's star width.
      Properties.Settings.Default.TemplateWidth = TemplateWidth / (TotalWidth - TemplateWidth - 5);

      Properties.Settings.Default.Save();
    }

    /// <summary>
    /// With no argument it keeps the current list; otherwise the list is replaced by a sorted copy.
    /// It only updates the settings object, and callers call Save themselves.
    /// </summary>
    private void SaveFavoritePaths(List<string> Paths = null)
    {
      if (Paths != null)
        _FavoriteFolders = Paths.OrderBy(p => p).ToList();

      var FolderCollection = new System.Collections.Specialized.StringCollection();
      // A null favorites list is stored as an empty collection rather than null.
      if (_FavoriteFolders != null)
        FolderCollection.AddRange(_FavoriteFolders.ToArray());
      Properties.Settings.Default.FavoriteFolders = FolderCollection;
    }

    private void TrapLibrarySkippedItem(object Sender, EventArgs e)
    {
      // The sender carries the skipped file name. The tracker is added through BeginInvoke because
      // this event can be raised from a worker task and _Progress is bound to the UI.
      var suspect = Sender as string;
      Action<UITracker> action = _Progress.Add;
      Application.Current.Dispatcher.BeginInvoke(action, new ErrorTracker("Skipped", Setting_UIHideError, "File \"" + suspect + "\" was skipped, as it is binary."));
    }
    #endregion

    #region Source fields
    private void Source_List_SelectAll(object sender, ExecutedRoutedEventArgs e)
    {
      Source_List.SelectAll();
    }

    private void Source_List_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Mirrors the ListBox selection onto each node's IsSelected flag, which the copy command
      // reads.
      foreach (var it in e.AddedItems.Cast<mvSource_Node>())
        it.IsSelected = true;
      foreach (var it in e.RemovedItems.Cast<mvSource_Node>())
        it.IsSelected = false;
    }

    private void Source_List_CopyToClipboard(object sender, ExecutedRoutedEventArgs e)
    {
      StringBuilder sb = new StringBuilder();
      // Copies in list order, not in the order the items were picked.
      foreach (var it in _Source_Rep)
        if (it.IsSelected)
          sb.AppendLine(it.Name);
      // Clipboard.SetText throws COMException when another process holds the clipboard; in that
      // case the copy is silently dropped.
      try { Clipboard.SetText(sb.ToString()); }
      catch (COMException)
      { }
      e.Handled = true;
    }
    #endregion

    #region Data fields
    private void Data_Tree_SelectAll(object sender, ExecutedRoutedEventArgs e)
    {
      Data_Tree.SelectAll();
    }

    private void Data_Tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Marks every currently selected node, not just the added ones, so IsSelected stays in step
      // with the control after multi-select changes.
      foreach (var it in (sender as ListBox).SelectedItems.OfType<MV_DataTree_Node>().ToList())
        it.IsSelected = true;
      foreach (var it in e.RemovedItems.Cast<MV_DataTree_Node>())
        it.IsSelected = false;
    }

    private void Data_Tree_CopyToClipboard(object sender, ExecutedRoutedEventArgs e)
    {
      StringBuilder sb = new StringBuilder();
      foreach (var it in Data_Tree.ItemsSource as DataTree_Representation)
        if (it.IsSelected)
          sb.AppendLine(it.Text);
      try { Clipboard.SetText(sb.ToString()); }
      catch (COMException)
      { }
      e.Handled = true;
    }
    #endregion

    #region Overlay
    private void Menu_Button_Click(object sender, RoutedEventArgs e)
    {
      Overlay_Panel.Visibility = Visibility.Visible;
    }
    #endregion

    #region Filter
    private void Text_Filter_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Shows the placeholder hint only while the filter box is empty.
      Text_Filter_Tooltip.Visibility = ((Text_Filter.Text.Length > 0) ? Visibility.Hidden : Visibility.Visible);
    }

    #endregion

    #region Overlay
    private void Overlay_MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
        Overlay_Panel.Visibility = Visibility.Hidden;
    }

    private void Overlay_Panel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (Overlay_Panel.Visibility == Visibility.Visible)
      {
        //Update default template values
        UpdateLibraryInformation();
      }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        // Escape toggles the overlay both ways.
        if (Overlay_Panel.Visibility == Visibility.Visible)
          Overlay_Panel.Visibility = Visibility.Hidden;
        else
          Overlay_Panel.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Refreshes the template counts and path and colours the buttons: coral when nothing loaded
    /// and nothing failed, wheat when some templates failed, and the template-path button's own
    /// background otherwise.
    /// </summary>
    private void UpdateLibraryInformation()
    {
      //Update default template values
      tbTemplates_Loaded.Text = _Library.Templates.Count.ToString();
      tbTemplates_Errors.Text = _Library.Templates.FailedToLoad.Count.ToString();
      tbTemplates_Total.Text = (_Library.Templates.FailedToLoad.Count + _Library.Templates.Count).ToString();
      tbTemplates_Path.Text = _Library.Templates.Path;
      Button_ReloadTemplate.ToolTip = "Reload templates";
      if ((_Library.Templates.Count == 0) && (_Library.Templates.FailedToLoad.Count == 0))
      {
        Button_ReloadTemplate.Background = Brushes.LightCoral;
        Menu_Button.Background = Brushes.LightCoral;
        Button_ReloadTemplate.ToolTip = "Program was unable to locate templates. Please, specify templates directory manually.";
      }
      else if (_Library.Templates.FailedToLoad.Count > 0)
      {
        Button_ReloadTemplate.Background = Brushes.Wheat;
        Menu_Button.Background = Brushes.Wheat;
        StringBuilder sb = new StringBuilder();
        // Builds a grammatical header; with 1 failure it reads "There is 1 error loading
        // templates:", and with 3 "There are 3 errors loading templates:".
        sb.AppendLine("There " +
          ((_Library.Templates.FailedToLoad.Count > 1) ? "are" : "is") + " " +
          _Library.Templates.FailedToLoad.Count + " error" +
          ((_Library.Templates.FailedToLoad.Count > 1) ? "s" : "") +
          " loading templates:");
        foreach (var it in _Library.Templates.FailedToLoad)
          sb.AppendLine("    \"" + it.Key + "\" - " + it.Value);
        // Cuts the final line break that AppendLine added, two characters on Windows, so the
        // tooltip does not end with an empty line.
        Button_ReloadTemplate.ToolTip = sb.ToString().Substring(0, sb.Length - 2);
      }
      else
      {
        Button_ReloadTemplate.Background = Button_TemplatePath.Background;
        Menu_Button.Background = Button_TemplatePath.Background;
      }
    }

    private void Button_TemplatePath_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new System.Windows.Forms.FolderBrowserDialog()
      {
        SelectedPath = (_Library.Templates.Path.Length == 0) ? "." : Path.GetFullPath(_Library.Templates.Path),
        Description = "Choose directory, containing templates",
        ShowNewFolderButton = false
      };
      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        _Library.Templates.Path = dialog.SelectedPath;
        UpdateLibraryInformation();
        // The new path goes into settings but is written to disk only at the next Save, such as on
        // closing.
        Properties.Settings.Default.PathTemplate = _Library.Templates.Path;
      }
    }

    private void Button_ReloadTemplate_Click(object sender, RoutedEventArgs e)
    {
      // Assigning the current path back to itself is the reload: it sends the same directory
      // through the Path setter again.
      _Library.Templates.Path = _Library.Templates.Path;
      UpdateLibraryInformation();
    }
    #endregion

    #region Data / Navigation Tree / Values
    /// <summary>
    /// Fills only the active tab for the selected navigation node; the other tabs are left empty
    /// until their tab is chosen.
    /// </summary>
    private void UpdateData()
    {

      var SelectedTab = Data_TabControl.SelectedIndex;
      var mv_Node = Navigation_Tree.SelectedItem as mvNavTree;
      if (mv_Node == null) return;

      switch (SelectedTab)
      {
        // Links are grouped into source blocks. A link whose only source line equals its name is a
        // bare entry and is gathered with neighbouring bare entries into one untitled block.
        // Templates, files and other links first flush that pending group, so order is kept. For
        // bare A, bare B, file F, bare C the result is [null: A, B], [F: F's lines], [null: C].
        case 0:
          //Source
          var sources = new List<mvSource_Block>();
          if (mv_Node.Links != null)
          {
            var free_sources = new List<string>();
            foreach (var link in mv_Node.Links)
              if (link is dTemplate)
              {
                if (free_sources.Count > 0)
                {
                  sources.Add(new mvSource_Block(null, free_sources));
                  free_sources.Clear();
                }
                // A template contributes one titled block for each child, rather than one block
                // for itself.
                sources.AddRange(link.Children.Select(it => new mvSource_Block(it.Name, it.Source)));
              }
              else if (link is dFile)
              {
                if (free_sources.Count > 0)
                {
                  sources.Add(new mvSource_Block(null, free_sources));
                  free_sources.Clear();
                }
                // A file with no source lines still gets an empty titled block.
                sources.Add(new mvSource_Block((link as dFile).Name, link.Source ?? new string[0]));
              }
              else if (((link.Source.Length == 1) && (link.Source[0] == link.Name)))
                free_sources.Add(link.Source[0]);
              else
              {
                if (free_sources.Count > 0)
                {
                  sources.Add(new mvSource_Block(null, free_sources));
                  free_sources.Clear();
                }
                sources.Add(new mvSource_Block(null, link.Source));
              }
            if (free_sources.Count > 0)
              sources.Add(new mvSource_Block(null, free_sources));
          }
          // Each new block set is filtered again with the current pattern.
          _Source_Rep.SourceData = sources;
          StartFiltering();
          break;
        case 1:
          //Tree
          if (mv_Node.Links == null)
            Data_Tree.ItemsSource = null;
          else
          {
            var d = new DataTree_Representation(mv_Node.Links);
            Data_Tree.ItemsSource = d;
            // A tree with a single root opens that root so its contents show at once.
            if (d.Count == 1) d[0].IsExpanded = true;
            if (d.Count > 0) Data_Tree.ScrollIntoView(d[0]);
          }
          break;
        case 2:
          //Values
          var unitedValues = new DataTable();
          Values_Grid.ItemsSource = null;
          if (mv_Node.Links == null) return;
          // Each link's values are merged into one table; columns are first put in name order,
          // then in the order of the distinct value headers that the links' rules report.
          IEnumerable<DataTable> vals = mv_Node.Links.Select(link => link.ValuesToDatatable());
          foreach (var it in vals)
            unitedValues.Merge(it);

          TextUtils.Miscs.DT_ReorderColumns(unitedValues, unitedValues.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).OrderBy(n => n).ToList());
          TextUtils.Miscs.DT_ReorderColumns(unitedValues, mv_Node.Links.SelectMany(link => link.Rules).SelectMany(iE => iE.GetAllValueHeaders()).Distinct().ToList());

          var willing_to_show = true;
          // At 30 or more columns the user must confirm before the grid is bound, because showing
          // a wide table can be slow.
          if (unitedValues.Columns.Count >= 30)
            willing_to_show = MessageBox.Show($"You are going to view {unitedValues.Columns.Count}x{unitedValues.Rows.Count} values table.\nThis could take some time to show. Continue?", "Too many values", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
          if (willing_to_show)
            Values_Grid.ItemsSource = new ListCollectionView(unitedValues.DefaultView);
          break;
      }
    }

    private void Navigation_Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // Clearing both views means the Tree tab sees zero items and rebuilds when it is next shown.
      Data_Tree.ItemsSource = null;
      Values_Grid.ItemsSource = null;
      UpdateData();

      e.Handled = true;
    }

    private void TreeItemDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var FE = e.OriginalSource as FrameworkElement;
      if (FE != null)
      {
        var m = FE.DataContext as MV_DataTree_Node;
        if (m != null)
        {
          // Double-clicking a data-tree row toggles its expansion, and the event is handled so the
          // click does not go further.
          m.IsExpanded = !(m.IsExpanded);
          e.Handled = true;
        }
      }
    }

    private void TabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged bubbles up from inner lists and grids as well; only changes raised by a
      // TabControl switch tabs.
      if (e.OriginalSource is System.Windows.Controls.TabControl)
        switch ((sender as TabControl)?.SelectedIndex)
        {
          case 0: UpdateData(); break;
          // The Tree tab is rebuilt only when it is empty, so returning to it keeps its expansion
          // state and selection.
          case 1: if (Data_Tree.Items.Count == 0) UpdateData(); break;
          case 2: UpdateData(); break;
        }
    }

    private void CheckBox_CombineRows_Checked(object sender, RoutedEventArgs e)
    {
      UpdateData();
    }

    private void CheckBox_CombineRows_Unchecked(object sender, RoutedEventArgs e)
    {
      UpdateData();
    }
    #endregion

    private void timer_Filter_Progress_Tick(object sender, EventArgs e)
    {
      // While a filter is running the bar shows its percent; after six idle ticks in a row (about
      // 600 ms) the timer stops itself.
      if (_Source_Rep.FilterState != null)
      {
        Progress_Filter.Visibility = Visibility.Visible;
        Progress_Filter.Value = _Source_Rep.FilterState.Percent;
        Progress_Filter.SetValue(Panel.ZIndexProperty, 2);
        false_ticks = 0;
      }
      else
      {
        Progress_Filter.Visibility = Visibility.Hidden;
        false_ticks++;
        if (false_ticks > 5)
          timer_Filter_Progress.Stop();
      }
    }


    private void Text_Filter_LostFocus(object sender, RoutedEventArgs e)
    {
      StartFiltering();
    }

    /// <summary>
    /// Return applies the filter and Escape cancels a running pass; both keys are consumed.
    /// </summary>
    private void Text_Filter_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        StartFiltering();
        e.Handled = true;
      }
      else
        if (e.Key == Key.Escape)
      {
        _Source_Rep.Cancel();
        e.Handled = true;
      }
    }

    private void StartFiltering()
    {
      string _NewPattern = Text_Filter.Text;
      try
      {
        // Error styling is cleared first and comes back only if assigning the pattern throws, in
        // which case the exception message becomes the tooltip.
        Text_Filter.Background = Brushes.Transparent;
        Text_Filter.ToolTip = null;
        _Source_Rep.Pattern = _NewPattern;
        // Processing runs on a pool thread, and the continuation starts the progress timer on the
        // UI thread because DispatcherTimer belongs to the dispatcher it was created on.
        if (_Source_Rep != null)
          Task.Factory.StartNew(() => _Source_Rep.StartProcessing()).ContinueWith(t => timer_Filter_Progress.Start(), TaskScheduler.FromCurrentSynchronizationContext());
      }
      catch (Exception pe)
      {
        Text_Filter.Background = Brushes.LightCoral;
        Text_Filter.ToolTip = pe.Message;
      }
    }
    #region Data loading
    private void Load_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void Load_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (_Library.WorkInProgress) _Library.Cancel();
      // Running library work is cancelled before the dialog opens; the dialog is sized to 90% of
      // this window's height.
      var lw = new LoadWindow(_SelectedSource, _FavoriteFolders) { Owner = this, Height = 0.9 * Height };
      var dialogresult = lw.ShowDialog();
      // ShowDialog returns a nullable bool; favorites are saved whatever the result, so edits made
      // in the dialog survive even when it is cancelled.
      var Selected = dialogresult.Value;
      SaveFavoritePaths(lw.FavoriteFolders);
      Properties.Settings.Default.Save();

      if (!Selected) return;

      _SelectedSource = lw.SelectedItems;

      // The old tree is unbound before the new load begins and is replaced only when processing
      // has not been cancelled.
      Navigation_Tree.ItemsSource = null;

      StateObject TestState = new StateObject("Testing", 0L) { Text = "Trying to match templates to data." };
      StateObject LoadState = new StateObject("Loading", 0L) { Text = "Initial data loading and parsing." };
      StateObject ProcState = new StateObject("Processing", 0L) { Text = "Applying rules to the data. This might look as stuck - please wait." };
      StateObject TreeState = new StateObject("Navigation tree", 0L) { Text = "Aggregating navigation tree." };
      // Cancellation is chained: cancelling testing also cancels loading, and cancelling loading
      // also cancels processing.
      TestState.OnCancelled += (z, s) => LoadState.Cancelled = true;
      LoadState.OnCancelled += (z, s) => ProcState.Cancelled = true;

      _Progress.Add(new ProgressTracker(TestState));
      _Progress.Add(new ProgressTracker(LoadState));
      _Progress.Add(new ProgressTracker(ProcState));
      _Progress.Add(new ProgressTracker(TreeState));

      // Blocks the UI thread, polling every 10 ms, until the cancelled earlier run reports it has
      // stopped, so two runs never share the library.
      while (_Library.WorkInProgress)
        System.Threading.Thread.Sleep(10);

      // Test, Load and Process run one after another on long-running tasks. These continuations
      // run whether or not the step before them faulted, so each step relies on its StateObject to
      // notice cancellation.
      Task.Factory.StartNew(() =>
      {
        TestState.Name = "Testing...";
        _Library.Test(_SelectedSource, TestState);
      }, TaskCreationOptions.LongRunning)
      .ContinueWith(_ =>
      {
        LoadState.Name = "Loading...";
        _Library.Load(LoadState);
      }, TaskContinuationOptions.LongRunning)
      .ContinueWith(_ =>
      {
        ProcState.Name = "Processing...";
        _Library.Process(ProcState);
      }, TaskContinuationOptions.LongRunning)
      .ContinueWith(_ =>
      {
        TreeState.Started = true;

        // A new tree is built only when processing was not cancelled; otherwise the previous tree
        // object is kept but stays unbound.
        if (!ProcState.Cancelled)
          _Navigation_Tree = new mvNavTree_Collection(_Library.Items);

        TreeState.Finished = true;
      }).ContinueWith(_ =>
      {
        if (!ProcState.Cancelled)
        {
          // The tree is bound in a continuation on the captured UI context, since ItemsSource can
          // only be set on the UI thread.
          Navigation_Tree.ItemsSource = _Navigation_Tree;
        }
      }, TaskScheduler.FromCurrentSynchronizationContext());
    }
    #endregion
    int false_ticks = 0;

    #region BringIntoView override
    /// <summary>
    /// Depth-first search that returns the first descendant of type T, checking each child before
    /// its subtree, or null if there is none.
    /// </summary>
    static T FindVisualChild<T>(DependencyObject obj)
      where T : DependencyObject
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(obj, i);
        if (child != null && child is T)
        {
          return (T)child;
        }
        else
        {
          T childOfChild = FindVisualChild<T>(child);
          if (childOfChild != null)
            return childOfChild;
        }
      }
      return null;
    }

    private void Source_List_Scroll_Changed(object sender, ScrollChangedEventArgs e)
    {
      var sp = FindVisualChild<VirtualizingStackPanel>(Source_List);
      if ((Source_List.Items.Count > 0) && (sp != null))
      {
        // The panel's offset along its stacking direction is taken as the index of the top item
        // and passed on so the sticky header can follow it.
        int index = ((sp.Orientation == Orientation.Horizontal) ? (int)sp.HorizontalOffset : (int)sp.VerticalOffset);
        _Source_Rep.UpdatePreviousHeader(index);
      }
    }

    ScrollViewer TemplateTreeSV;
    bool TemplateTreeResetHO = false;
    double TemplateTreeHO;
    /// <summary>
    /// Saves the horizontal offset before the tree scrolls an item into view; the next scroll
    /// change restores it, so selecting a node scrolls only vertically.
    /// </summary>
    private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
      // The ScrollViewer is looked up once and cached on first use.
      if (TemplateTreeSV == null) TemplateTreeSV = FindVisualChild<ScrollViewer>(Navigation_Tree);
      TemplateTreeHO = TemplateTreeSV.HorizontalOffset;
      TemplateTreeResetHO = true;
    }

    private void TreeViewScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (TemplateTreeResetHO)
      {
        TemplateTreeSV.ScrollToHorizontalOffset(TemplateTreeHO);
        TemplateTreeResetHO = false;
      }
    }

    ScrollViewer DataTreeSV;
    double DataTreeHO;
    bool DataTreeResetHO = false;
    /// <summary>
    /// Same horizontal-offset preservation as the navigation tree, applied to the data-tree list.
    /// </summary>
    private void ListBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
      if (DataTreeSV == null) DataTreeSV = FindVisualChild<ScrollViewer>(Data_Tree);
      DataTreeHO = DataTreeSV.HorizontalOffset;
      DataTreeResetHO = true;
    }

    private void ListBoxScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (DataTreeResetHO)
      {
        DataTreeSV.ScrollToHorizontalOffset(DataTreeHO);
        DataTreeResetHO = false;
      }
    }
    #endregion

    int ClipboardCounter = 0;
    private void Navigation_Tree_Paste(object sender, ExecutedRoutedEventArgs e)
    {
      if (Clipboard.ContainsText())
      {
        // Splits on every line-ending style; "\r\n" is listed first so a Windows line break counts
        // as one break and not two.
        var ClipboardText = Clipboard.GetText().Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        // The counter goes up on every paste attempt, including cancelled ones, so default
        // fragment names stay distinct.
        var PasteFileDialog = new PasteFileConfirmation("Clipboard fragment " + ClipboardCounter++, ClipboardText) { Owner = this };
        PasteFileDialog.ShowDialog();
        if (PasteFileDialog.Result)
        {
          _Library.AddItem(PasteFileDialog.FileName, ClipboardText);
          // After the fragment is added the whole navigation tree is rebuilt, which resets its
          // expansion and selection.
          _Navigation_Tree = new mvNavTree_Collection(_Library.Items);
          Navigation_Tree.ItemsSource = _Navigation_Tree;
        }
      }
    }


    #region Exposing the item keyboard manipulation to control
    /// <summary>
    /// When collapsing, descendants are collapsed before the node itself; when expanding, the node
    /// opens before its descendants, so each level is opened from the top down.
    /// </summary>
    void IsExpanded_Recursive_DataTree_Node(MV_DataTree_Node Node, bool NewValue)
    {
      if ((NewValue == false) && (Node.Children != null))
        foreach (var ch in Node.Children)
          IsExpanded_Recursive_DataTree_Node(ch, NewValue);
      Node.IsExpanded = NewValue;
      if ((NewValue == true) && (Node.Children != null))
        foreach (var ch in Node.Children)
          IsExpanded_Recursive_DataTree_Node(ch, NewValue);
    }
    /// <summary>
    /// Index of the row to focus after the next layout pass; -1 means none is pending.
    /// </summary>
    int data_tree_list_item_index_to_focus = -1;

    private void Data_Tree_KeyDown(object sender, KeyEventArgs e)
    {
      ModifierKeys modifiers = Keyboard.Modifiers;
      bool Ctrl = (modifiers & ModifierKeys.Control) == ModifierKeys.Control;
      bool Shift = (modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

      var selected = Data_Tree.SelectedItem as MV_DataTree_Node;
      var itemIndex = Data_Tree.SelectedIndex;

      // Right without modifiers expands a collapsed node, moves into an expanded one, or, on a
      // leaf, jumps forward to the next row that is either shallower or expandable. Ctrl+Right
      // expands the whole subtree. Shift+Right does nothing but is still consumed.
      if (e.Key == Key.Right)
      {
        data_tree_list_item_index_to_focus = itemIndex;
        if ((selected is MV_DataTree_Node) && (!Shift) && (!Ctrl))
        {
          if ((selected.IsExpandable) && (!selected.IsExpanded))
            selected.IsExpanded = true;
          else
            if (selected.IsExpanded)
          {
            data_tree_list_item_index_to_focus = itemIndex + 1;
            Data_Tree.SelectedIndex = Data_Tree.SelectedIndex + 1;
          }
          else
          {
            var DataTree = ((DataTree_Representation)(Data_Tree.ItemsSource));
            int TargetLevel = selected.Level;
            // The scan starts at the current row, but that row is a non-expandable leaf at
            // TargetLevel, so it never matches and the first hit is always a later row.
            for (int i = Data_Tree.SelectedIndex; i < DataTree.Count; i++)
              if ((DataTree[i].Level < TargetLevel) || (DataTree[i].IsExpandable))
              {
                data_tree_list_item_index_to_focus = i;
                Data_Tree.SelectedIndex = i;
                break;
              }
          }
        }
        else
          if ((selected is MV_DataTree_Node) && (!Shift) && (Ctrl))
        {
          IsExpanded_Recursive_DataTree_Node(selected, true);
        }
        e.Handled = true;
      }
      else if (e.Key == Key.Left)
      {
        data_tree_list_item_index_to_focus = itemIndex;
        if ((selected is MV_DataTree_Node) && (!Shift))
        {
          // Left collapses an expanded node, Ctrl+Left collapses its whole subtree, and on a
          // collapsed node it walks back to the nearest shallower row, which is the parent.
          // Shift+Left does nothing.
          if ((selected.IsExpanded) && (!Ctrl))
            selected.IsExpanded = false;
          else
            if (selected.IsExpanded)
            IsExpanded_Recursive_DataTree_Node(selected, false);
          else
          {
            var DataTree = ((DataTree_Representation)(Data_Tree.ItemsSource));
            int TargetLevel = selected.Level;
            for (int i = Data_Tree.SelectedIndex; i >= 0; i--)
              if (DataTree[i].Level < TargetLevel)
              {
                data_tree_list_item_index_to_focus = i;
                Data_Tree.SelectedIndex = i;
                break;
              }
          }
        }
        e.Handled = true;
      }
    }

    /// <summary>
    /// The pending index is cleared before use so the focus change happens once. If the row's
    /// container has not been generated yet, the list first scrolls to the selection and focus is
    /// attempted on a later dispatcher pass.
    /// </summary>
    private void Data_Tree_LayoutUpdated(object sender, EventArgs e)
    {
      //See http://stackoverflow.com/questions/12218993/using-refocus-after-selecteditem-fires-itemcontainergenerator-statuschanged-with
      if (data_tree_list_item_index_to_focus >= 0)
      {
        var pIndex = data_tree_list_item_index_to_focus;
        data_tree_list_item_index_to_focus = -1;
        {
          ListBoxItem item = Data_Tree.ItemContainerGenerator.ContainerFromIndex(pIndex) as ListBoxItem;
          if (item == null)
            Dispatcher.BeginInvoke(new Action(() =>
            {
              Data_Tree.ScrollIntoView(Data_Tree.SelectedItem);
              var bLi = Data_Tree.ItemContainerGenerator.ContainerFromIndex(pIndex) as ListBoxItem;
              if (bLi != null)
                bLi.Focus();
            }));
          else
            Dispatcher.BeginInvoke(new Action(() =>
            {
              item.Focus();
            }));
        }
      }
    }
    #endregion

    #region Values_Grid_Sort
    private void Values_Grid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
      e.Column.CanUserSort = true;
    }

    /// <summary>
    /// Natural comparer for value cells: text parts compare case-insensitively and runs of digits
    /// compare as numbers, so "item9" sorts before "item10".
    /// </summary>
    private class NaturalSort : IComparer, IComparer<string>
    {
      private readonly DataGridColumn column;
      private class InvertedComparer : IComparer
      {
        private readonly IComparer comparer;
        public InvertedComparer(IComparer comparer) { this.comparer = comparer; }
        public int Compare(object x, object y) { return comparer.Compare(y, x); }
      }
      public IComparer Ascending { get { return this; } }
      public IComparer Descending { get; }
      /// <summary>
      /// Descending wraps this comparer and swaps its arguments, so it gives the exact reverse of
      /// the ascending order.
      /// </summary>
      public NaturalSort(DataGridColumn Column) { Descending = new InvertedComparer(this); column = Column; }
      /// <summary>
      /// Returns the run starting at start that is made of non-digits, or of digits when
      /// ConsumeDigits is set, capped at MaxLength, together with the index just after it; at the
      /// end of the string it returns an empty run.
      /// </summary>
      private (string segment, int nextStart) Consume(string str, int start, bool ConsumeDigits = false, int MaxLength = int.MaxValue)
      {
        if (MaxLength <= 0) throw new ArgumentOutOfRangeException(nameof(MaxLength));
        if (start >= str.Length)
          return (string.Empty, str.Length);
        int i = start;
        for (; (i < str.Length) && (i - start < MaxLength); i++)
          if (Char.IsDigit(str[i]) != ConsumeDigits)
            return (str.Substring(start, i - start), i);
        return (str.Substring(start, i - start), i);
      }

      public int Compare(object x, object y)
      {
        // Cells are looked up by the column header and compared by the Value of their dValue; a
        // cell that is not a dValue compares as null and sorts first.
        var xVal = (x as System.Data.DataRowView).Row[column.Header as string];
        var yVal = (y as System.Data.DataRowView).Row[column.Header as string];
        return Compare((xVal as dValue)?.Value, (yVal as dValue)?.Value);
      }

      public int Compare(string A, string B)
      {
        // Null sorts before everything, then the empty string; two nulls or the same instance
        // compare equal.
        if (ReferenceEquals(A, B)) return 0;
        if (A == null) return -1;
        if (B == null) return 1;
        if (A.Length == 0) return -1;
        if (B.Length == 0) return 1;
        string segmentA;                //store Extracted String Segement
        string segmentB;
        string _digitA;                 //store Extracted Numeral Segement
        string _digitB;
        int iA = 0;                     //the pointer to A
        int iB = 0;                     //the pointer to B
        while (iA != A.Length && iB != B.Length)
        {                               //Main loop
                                        //Extract the string beginning from current pointer position
          (segmentA, iA) = Consume(A, iA);
          (segmentB, iB) = Consume(B, iB);
          // Trailing NUL characters are dropped from the text parts so they do not affect the
          // comparison.
          segmentA = segmentA.TrimEnd('\0');
          segmentB = segmentB.TrimEnd('\0');
          (_digitA, iA) = Consume(A, iA, true, 9);
          (_digitB, iB) = Consume(B, iB, true, 9);
          int cmpResult = String.Compare(segmentA, segmentB, true); //Compare the two extracted string fragments
          if (cmpResult != 0) return cmpResult;                     //if they are differnt, the result can be returned
          //handle numeral segements
          if (_digitA != _digitB)
          {                             //if the two segements are different, judge the length, then the value
            // When only one side has digits at this point, that side sorts after; for "a" against
            // "a1" the digit runs are "" and "1", giving -1.
            if (_digitA.Length == 0) return -1;
            if (_digitB.Length == 0) return 1;
            // Runs that differ as text but match in value, such as "01" and "1", count as equal
            // and the loop goes on.
            cmpResult = Int32.Parse(_digitA).CompareTo(Int32.Parse(_digitB));
            if (cmpResult != 0) return cmpResult;
          }
        }
        // When one string runs out, the one with fewer characters left sorts first.
        return (A.Length - iA).CompareTo(B.Length - iB);
      }
    }

    private void Values_Grid_Sorting(object sender, DataGridSortingEventArgs e)
    {
      var column = e.Column;
      var sort = new NaturalSort(e.Column);
      DataGrid dataGrid = (DataGrid)sender;
      if (!(CollectionViewSource.GetDefaultView(dataGrid.ItemsSource) is ListCollectionView lcv))
        return;
      // Each header click goes from unsorted to ascending, from ascending to descending, and from
      // descending back to unsorted; the event is handled so the grid's own sort does not run.
      switch (column.SortDirection)
      {
        case ListSortDirection.Ascending:
          column.SortDirection = ListSortDirection.Descending;
          lcv.CustomSort = sort.Descending;
          break;
        case ListSortDirection.Descending:
          column.SortDirection = null;
          lcv.CustomSort = null;
          break;
        default:
          column.SortDirection = ListSortDirection.Ascending;
          lcv.CustomSort = sort.Ascending;
          break;
      }
      e.Handled = true;
    }

    #endregion
  }
}
