/*
 * Builds a selection or search page whose layout depends on navigation parameters read from the
 * shell view model. The constructor picks one of three view model constructors, depending on
 * whether a text parameter exists, whether a group name was given and whether a folder list object
 * was passed. It then adds a search header in row 0 and, based on the view model's TypeSearch
 * string, a list template, a path control and action buttons. The view model becomes the binding
 * context once every control is added, and the theme active at construction is reapplied each time
 * the page appears.
 */
using System;
using System.Collections.Generic;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class IGroupSelectPage : ContentPage
  {
    /// <summary>
    /// Chosen in the constructor; it supplies TypeSearch, the add button text and both button
    /// commands.
    /// </summary>
    IGroupSelectViewModel _vm;
    /// <summary>
    /// Captured at construction so OnAppearing can restore the theme the page was created under.
    /// </summary>
    private string _themeOriginal = string.Empty;
    public IGroupSelectPage()
    {
      try
      {
        // Stays null unless no group name came with the parameter and the parameter object is a
        // List<FolderItem>. When set, it selects the folder constructor, allows the news template
        // and gives the two-button layout.
        List<FolderItem> listFolderItems = null;
        InitializeComponent();
        _themeOriginal = AppShellRoutes.ThemeNow;
        // With no text parameter, the parameterless view model is used and neither the group nor
        // the parameter object is read.
        string param = AppShellViewModel.GetParameterTxt();
        if (string.IsNullOrEmpty(param))
          _vm = new IGroupSelectViewModel();
        else
        {
          var group = AppShellViewModel.GetGroup();
          // The folder list is only considered when the group's first item is null or empty. Any
          // other object type yields null through `as`, which falls back to the group constructor.
          if (string.IsNullOrEmpty(group.Item1))
            listFolderItems = AppShellViewModel.GetParameterObject() as List<FolderItem>;
          if (listFolderItems != null)
            _vm = new IGroupSelectViewModel(string.Empty, string.Empty, listFolderItems, param);
          else
            _vm = new IGroupSelectViewModel(group.Item1, group.Item2, null, param);
        }

        SearchGeneralTemplate searchGeneralTemplate = new SearchGeneralTemplate()
        {
          HorizontalOptions = LayoutOptions.FillAndExpand,
          VerticalOptions = LayoutOptions.Start
        };
        // The search header sits in row 0 across both columns.
        Grid.SetRow(searchGeneralTemplate, 0);
        Grid.SetColumn(searchGeneralTemplate, 0);
        Grid.SetColumnSpan(searchGeneralTemplate, 2);
        gridMain.Children.Add(searchGeneralTemplate);

        // An empty TypeSearch or values "5" to "12" get the search template spanning rows 1 and 2.
        if (string.IsNullOrEmpty(_vm.TypeSearch) ||
          _vm.TypeSearch == "5" || _vm.TypeSearch == "6" || _vm.TypeSearch == "7" || _vm.TypeSearch == "8" ||
          _vm.TypeSearch == "9" || _vm.TypeSearch == "10" || _vm.TypeSearch == "11" || _vm.TypeSearch == "12")
        {
          AllSearchTemplate allSearchTemplate = new AllSearchTemplate()
          {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
          };
          Grid.SetRow(allSearchTemplate, 1);
          Grid.SetRowSpan(allSearchTemplate, 2);
          Grid.SetColumn(allSearchTemplate, 0);
          Grid.SetColumnSpan(allSearchTemplate, 2);
          gridMain.Children.Add(allSearchTemplate);
        }
        else if (_vm.TypeSearch == "1" || _vm.TypeSearch == "2" || _vm.TypeSearch == "3" || _vm.TypeSearch == "15")
        {
          // Values "1", "2", "3" and "15" use the select template.
          AllSelectTemplate allSelectTemplate = new AllSelectTemplate()
          {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
          };
          Grid.SetRow(allSelectTemplate, 1);
          Grid.SetRowSpan(allSelectTemplate, 2);
          Grid.SetColumn(allSelectTemplate, 0);
          Grid.SetColumnSpan(allSelectTemplate, 2);
          gridMain.Children.Add(allSelectTemplate);
        }
        else if (_vm.TypeSearch == "4" && listFolderItems != null)
        {
          // Value "4" adds the news template only when a folder list was passed. Otherwise, and
          // for any unlisted value, no list template is added.
          NewsSelectTemplate newsSelectTemplate = new NewsSelectTemplate()
          {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
          };
          Grid.SetRow(newsSelectTemplate, 1);
          Grid.SetRowSpan(newsSelectTemplate, 2);
          Grid.SetColumn(newsSelectTemplate, 0);
          Grid.SetColumnSpan(newsSelectTemplate, 2);
          gridMain.Children.Add(newsSelectTemplate);
        }

        // This is the exact negation of the first template condition, so the path control and
        // buttons appear only outside that search set. They share row 2 with the template above.
        if (!string.IsNullOrEmpty(_vm.TypeSearch) && _vm.TypeSearch != "5" && _vm.TypeSearch != "6" &&
          _vm.TypeSearch != "7" && _vm.TypeSearch != "8" && _vm.TypeSearch != "9" && _vm.TypeSearch != "10" &&
          _vm.TypeSearch != "11" && _vm.TypeSearch != "12")
        {
          PathControl pathControl = new PathControl();
          Grid.SetRow(pathControl, 2);
          Grid.SetColumn(pathControl, 0);
          Grid.SetColumnSpan(pathControl, 2);
          gridMain.Children.Add(pathControl);
          Button addButton = new Button()
          {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Text = _vm.ButtonAction,
            Command = _vm.AddCommand
          };
          // Value "1" gets the secondary style, every other value here the primary one.
          if (_vm.TypeSearch == "1")
            addButton.Style = ResourceHelper.FindResource<Style>("ButtonSecondaryStyle");
          else
            addButton.Style = ResourceHelper.FindResource<Style>("ButtonPrimaryStyle");

          // Cancel goes in column 0 and add in column 1. Their margins (24,12 and 0,24) keep 24 at
          // the outer edges and a 12 gap between the buttons.
          if (listFolderItems != null)
          {
            Button cancelButton = new Button()
            {
              HorizontalOptions = LayoutOptions.FillAndExpand,
              VerticalOptions = LayoutOptions.Center,
              Margin = new Thickness(24, 15, 12, 0),
              Text = AppResources.ButtonCancel,
              Command = _vm.CancelCommand
            };
            cancelButton.Style = ResourceHelper.FindResource<Style>("ButtonSecondaryStyle");
            Grid.SetRow(cancelButton, 2);
            Grid.SetColumn(cancelButton, 0);
            gridMain.Children.Add(cancelButton);
            addButton.Margin = new Thickness(0, 15, 24, 0);
            Grid.SetRow(addButton, 2);
            Grid.SetColumn(addButton, 1);
            gridMain.Children.Add(addButton);
          }
          else
          {
            // A lone add button spans both columns with 24 on each side.
            addButton.Margin = new Thickness(24, 15, 24, 0);
            Grid.SetRow(addButton, 2);
            Grid.SetColumn(addButton, 0);
            Grid.SetColumnSpan(addButton, 2);
            gridMain.Children.Add(addButton);
          }
        }

        // Children added above inherit this context.
        BindingContext = _vm;
      }
      catch (Exception)
      {
      }
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      AppShellRoutes.SetThisTheme(_themeOriginal);
    }
  }
}
