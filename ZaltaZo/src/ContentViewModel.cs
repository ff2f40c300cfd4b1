/*
 * Shows one entry at a time from a list of strings passed through the shell's navigation
 * parameters, each string splitting at its first semicolon into a value and extra text. Next and
 * previous commands move an index and redraw through SetContent, which also decides which arrows
 * are visible. An options sheet offers forwarding, saving and sharing, plus opening a document or
 * a hyperlink for some item types. Each action branches on the item type number given to the
 * constructor.
 */
using ZaltaZo.Common;
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
	public class ContentViewModel : BaseViewModel
   {
      /// <summary>
      /// Holds the first part of the current entry: the text itself for text items, otherwise a
      /// local file path used for forwarding, export and sharing.
      /// </summary>
      private string _imageToSend = string.Empty;
      private int _typeItem;
      private readonly Command _optionsCommand;
      private readonly Command _nextCommand;
      private readonly Command _beforeCommand;
      private readonly Command _closeCommand;
      private bool _isVisibleBefore;
      private bool _isVisibleNext;
      private string _infoExtra = string.Empty;
      /// <summary>
      /// Set to the 1-based position only for audio items, so index 2 shows "3".
      /// </summary>
      private string _infoExtra2 = string.Empty;
      /// <summary>
      /// Position in _items; -1 or any out-of-range value makes SetContent show an empty entry.
      /// </summary>
      private int _index = -1;
      private List<string> _items;
      public string ImageToSend { get { return _imageToSend; } set { SetPropertyInterface(ref _imageToSend, (value == null) ? string.Empty : value.Trim()); } }
      public string InfoExtra { get { return _infoExtra; } set { SetPropertyInterface(ref _infoExtra, (value == null) ? string.Empty : value.Trim()); } }
      public string InfoExtra2 { get { return _infoExtra2; } set { SetPropertyInterface(ref _infoExtra2, (value == null) ? string.Empty : value.Trim()); } }
		public ContentViewModel(int typeItem) : base()
		{
         _typeItem = typeItem;
         _items = AppShellViewModel.GetParameterObject() as List<string>;
         // The index arrives as text; Convert.ToInt16 throws FormatException if it is not a
         // number.
         _index = Convert.ToInt16(AppShellViewModel.GetParameterTxt());
         SetContent();
         _optionsCommand = new Command(async () => await ProcessOptions());
         _nextCommand = new Command(() => MoveImage(1));
         _beforeCommand = new Command(() => MoveImage(-1));
         _closeCommand = new Command(async () => await Shell.Current.GoToAsync(".."));
      }
      /// <summary>
      /// Splits at the first semicolon: "a.jpg;note;x" gives ("a.jpg", "note;x"). With no
      /// semicolon, or one at position 0, the whole string becomes the first value, so ";x" stays
      /// ";x".
      /// </summary>
      private (string value1, string value2) GetInfo(string received)
      {
         if (string.IsNullOrEmpty(received))
            return (string.Empty, string.Empty);
         else
         {
            int pos = received.IndexOf(";");
            if (pos > 0)
               return (received.Substring(0, pos), received.Substring(pos + 1));
            else
               return (received, string.Empty);
         }
      }
      public ICommand OptionsCommand { get { return _optionsCommand; } }
      public ICommand NextCommand { get { return _nextCommand; } }
      public ICommand BeforeCommand { get { return _beforeCommand; } }
      public ICommand CloseCommand { get { return _closeCommand; } }
      public bool IsVisibleBefore { get { return _isVisibleBefore; } set { SetPropertyInterface(ref _isVisibleBefore, value); } }
      public bool IsVisibleNext { get { return _isVisibleNext; } set { SetPropertyInterface(ref _isVisibleNext, value); } }
      private void SetContent()
      {
         // An index outside the list clears everything and hides both arrows. MoveImage does not
         // clamp _index, so hiding the arrows is what keeps the user inside the list.
         if (_index >= 0 && _items.Count > _index)
         {
            var item = GetInfo(_items[_index]);
            ImageToSend = item.value1;
            InfoExtra = item.value2;
            IsVisibleBefore = _index > 0;
            IsVisibleNext = _index < _items.Count - 1 && _index >= 0;
            // Only audio items show a number; other types clear InfoExtra2 so a value from an
            // earlier entry is not kept.
            if (_typeItem == FolderItemEnum.GetFolderItemAudioId())
               InfoExtra2 = (_index+1).ToString();
            else
               InfoExtra2 = string.Empty;
         }
         else
         {
            ImageToSend = string.Empty;
            InfoExtra = string.Empty;
            InfoExtra2 = string.Empty;
            IsVisibleBefore = false;
            IsVisibleNext = false;
         }
      }
      private void MoveImage(int move)
      {
         _index += move;
         SetContent();
      }
      /// <summary>
      /// Builds the choices on each call because two depend on context: open-document only on
      /// Android for documents, hyperlink only for text that contains one. Any exception from a
      /// chosen action ends in one error message with code 112.
      /// </summary>
      public async Task ProcessOptions()
      {
         try
         {
            List<string> options = new List<string>();
            options.Add(AppResources.MessageActionForward);
            options.Add(AppResources.ButtonSave2);
            options.Add(AppResources.MessageActionShare);
            if (Device.RuntimePlatform == Device.Android && _typeItem == FolderItemEnum.GetFolderItemDocumentId())
               options.Add(AppResources.ButtonOpenDocument);
            if (_typeItem == FolderItemEnum.GetFolderItemTextId() && FuncUtil.HasHyperlink(ImageToSend))
               options.Add(AppResources.MessageActionHyperlink);
            // The sheet returns the chosen label, so each branch compares against the same
            // resource strings used to build the list; a result matching none of them does
            // nothing.
            string result2 = await DialogService.MessageActionSheetAsync("Pelican", options.ToArray());
            if (result2 == AppResources.MessageActionForward)
            {
               // Goes back a page before forwarding. Text is forwarded as ItemSource; other types
               // go as a local source with InfoExtra as the complement.
               await Shell.Current.GoToAsync("..");
               FolderItem itemToForward = new FolderItem();
               itemToForward.TypeItem = _typeItem;
               itemToForward.OrderItem = 0;
               itemToForward.ItemSourceLocal = string.Empty;
               if (_typeItem == FolderItemEnum.GetFolderItemTextId())
                  itemToForward.ItemSource = ImageToSend;
               else
               {
                  itemToForward.ItemSource = string.Empty;
                  itemToForward.ItemSourceLocal = ImageToSend;
                  itemToForward.ItemSourceComplement = InfoExtra;
               }
               await GroupNewViewModel.CopyListFolderItems(new List<FolderItem> { itemToForward }, null, string.Empty, string.Empty);
            }
            else if (result2 == AppResources.ButtonSave2)
            {
               if (_typeItem == FolderItemEnum.GetFolderItemTextId())
                  await SaveText();
               else if (_typeItem == FolderItemEnum.GetFolderItemImageId())
                  GroupNewViewModel.ExportImage(ImageToSend);
               else
                  await SaveFile();
            }
            else if (result2 == AppResources.MessageActionShare)
            {
               if (_typeItem == FolderItemEnum.GetFolderItemTextId())
                  await MessageActionsViewModel.ShareText(ImageToSend, "Pelican");
               else
                  await MessageActionsViewModel.ShareDocument(ImageToSend, "Pelican");
            }
            else if (result2 == AppResources.ButtonOpenDocument && _typeItem == FolderItemEnum.GetFolderItemDocumentId())
            {
               await MessageActionsViewModel.OpenDocument(ImageToSend, "Pelican");
            }
            else if (result2 == AppResources.MessageActionHyperlink)
            {
               await MessageActionsViewModel.OpenHyperlink(ImageToSend, "Pelican");
            }
         }
         catch (Exception)
         {
            DialogService.MessageSimple("Pelican", string.Format(AppResources.ErrorMessage, "112"));
         }
      }
      /// <summary>
      /// Writes the text content to the export path obtained for a fixed file name, then reports
      /// that name.
      /// </summary>
      private async Task SaveText()
      {
         string fileText = "Pelican_Text.txt";
         string source = await GroupNewViewModel.GetDirExportFileSystem(fileText);
         System.IO.File.WriteAllText(source, ImageToSend);
         DialogService.MessageSimple(AppResources.FolderItemText, string.Format(AppResources.FolderExportDocument, fileText));
      }
      /// <summary>
      /// Prefixes the source file's name with a fixed tag and copies it with overwrite enabled, so
      /// an existing export with the same name is replaced.
      /// </summary>
      private async Task SaveFile()
      {
         string fileAudio = "Pelican_" + System.IO.Path.GetFileName(ImageToSend);
         var exportPath = await GroupNewViewModel.GetDirExportFileSystem(fileAudio);
         System.IO.File.Copy(ImageToSend, exportPath, true);
         DialogService.MessageSimple(AppResources.MessageAttachmentAudio, string.Format(AppResources.FolderExportDocument, fileAudio));
      }
   }
}
