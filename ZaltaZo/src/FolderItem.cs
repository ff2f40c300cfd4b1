using Newtonsoft.Json;

namespace ZaltaZo
{
	/// <summary>
	/// Para armazenar um item da pasta itens em um JSOn no proprio folder.
	/// </summary>
	public class FolderItem : ObservableObject, ISelected
	{
		/// <summary>
		/// Que tipo de item:Image; Document, etc @see FolderItemEnum.
		/// </summary>
		public int TypeItem { get; set; } = 1;
		/// <summary>
		/// Ordem do item.
		/// </summary>
		public int OrderItem { get; set; } = 0;

		private string _itemSource = string.Empty;

		/// <summary>
		/// Texto do usuário, caminho do arquivo.
		/// </summary>
		public string ItemSource
		{
			get
			{
				return _itemSource;
			}
			set
			{
				if (value != _itemSource)
				{

					SetPropertyInterface(ref _itemSource, value, nameof(ItemSource));
					// TextToShow is derived from this value, so its binding is refreshed too.
					NotifyPropertyChanged(nameof(TextToShow));
				}
			}
		}

		/// <summary>
		/// Operação a ser aventada, add fazer click, move usando simulador.
		/// </summary>
		public string OperationToDo { get; set; } = string.Empty;

		/// <summary>
		/// Ordem no album.
		/// </summary>
		public int Order { get; set; }

		private string _itemSourceComplement = string.Empty;
		/// <summary>
		/// Se for documento o nome original do documento.
		/// </summary>
		public string ItemSourceComplement
		{
			get
			{
				return _itemSourceComplement;
			}
			set
			{
				if (value != _itemSourceComplement)
				{

					SetPropertyInterface(ref _itemSourceComplement, value, nameof(ItemSourceComplement));
					// Document items take their displayed name from this value, so TextToShow must
					// be refreshed.
					NotifyPropertyChanged(nameof(TextToShow));
				}
			}
		}

		private string _itemSourceLocal = string.Empty;


		/// <summary>
		/// Nome do arquivo em memória, que vai ser aberto o arquivo, para ser impresso, ou draggable item src.
		/// </summary>
		[JsonIgnore]
		public string ItemSourceLocal
		{
			get
			{
				return _itemSourceLocal;
			}
			set
			{
				SetPropertyInterface(ref _itemSourceLocal, value, nameof(ItemSourceLocal));


			}
		}

		[JsonIgnore]
		public string TextToShow
		{
			get
			{
				// Documents show their original file name from the complement; every other type
				// shows the source text itself.
				if (TypeItem == FolderItemEnum.GetFolderItemDocumentId())
				{
					return ItemSourceComplement;
				}
				else
				{
					return ItemSource;

				}
			}
		}


		/// <summary>
		/// Chave do folder selecionado.
		/// </summary>
		[JsonIgnore]
		public string KeyFolder { get; set; }

		[JsonIgnore]
		public string FolderName { get; set; }

		private string _isSelected = "1";


		/// <summary>
		/// "1": not selected "2" selected.
		/// </summary>
		[JsonIgnore]
		public string IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				SetPropertyInterface(ref _isSelected, value, nameof(IsSelected));


			}
		}

		private string _isSelectedItem = "1";


		/// <summary>
		/// "1": normal "2": selecionado.
		/// </summary>
		[JsonIgnore]
		public string IsSelectedItem
		{
			get
			{
				return _isSelectedItem;
			}
			set
			{
				SetPropertyInterface(ref _isSelectedItem, value, nameof(IsSelectedItem));


			}
		}

		private int _optionDragged = 1;

		/// <summary>
		/// Codigo da opção.
		/// </summary>
		[JsonIgnore]
		public int OptionDragged
		{
			get
			{
				return _optionDragged;
			}
			set
			{
				SetProperty(ref _optionDragged, value, nameof(OptionDragged));
			}
		}

		private bool _isBeingDragged = false;


		/// <summary>
		/// get/set valor se isBeing draggend.
		/// </summary>
		[JsonIgnore]
		public bool IsBeingDragged
		{
			get
			{
				return _isBeingDragged;
			}
			set
			{
				SetProperty(ref _isBeingDragged, value, nameof(IsBeingDragged));
			}
		}

		private bool _isBeingDraggedOver = false;


		/// <summary>
		/// get/set valor se isBeing draggend over.
		/// </summary>
		[JsonIgnore]
		public bool IsBeingDraggedOver
		{
			get
			{
				return _isBeingDraggedOver;
			}
			set
			{
				SetProperty(ref _isBeingDraggedOver, value, nameof(IsBeingDraggedOver));

			}
		}

		/// <summary>
		/// True se tem cabeçalho: imagem, audio ou jpeg.
		/// </summary>
		/// <returns></returns>
		public bool HasFileContent()
		{
			// Only image, audio and document items point at a file; text and location items carry
			// their content inline.
			return TypeItem == FolderItemEnum.GetFolderItemImageId()
				 || TypeItem == FolderItemEnum.GetFolderItemAudioId()
				 || TypeItem == FolderItemEnum.GetFolderItemDocumentId();
		}

		/// <summary>
		/// View de edição da pasta a que o item pertence.
		/// </summary>
		[JsonIgnore]
		public FolderEditionViewModel ParentView { get; set; }
	}
}
