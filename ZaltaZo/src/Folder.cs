using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using SkiaSharp;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;



namespace ZaltaZo
{
	///Este decorador [SQLite.Table("Folders")] cria a tabela se não existir para gravar o Folder.
	[SQLite.Table("Folders")]
	public class Folder : ObservableObject, IGroup, ISelected
	{
		/// <summary>
		/// Nome da tabelaque durante a geração de código no partial classe.
		/// </summary>
		[JsonIgnore]
		public const string NameTable = "Folders";
		/// <summary>
		/// Caso não tenha uma imagem setada, default.
		/// </summary>
		[JsonIgnore]
		public const string IMAGE_FOLDER_DEFAULT = "FolderDefault.png";
		/// <summary>
		/// These fields back properties that raise change notifications; the defaults give a new
		/// folder order 0 and no unread messages.
		/// </summary>
		private int _orderFolder = 0;
		private bool _isGrid;
		private bool _onlyAdminCanWrite;
		private int _countMessagesNew = 0;
		private DateTime? _dateLastMessage = null;
		private IGroup _groupParent = null;
		private UserProfile _userProfileParent = null;
		private DateTime _whenDay;
		private bool _isChecked;


		public string IdTypeGroup { get; set; }

		/// <summary>
		/// Chave primária do grupo.
		/// </summary>
		[PrimaryKey]
		public string KeyGroup { get; set; }

		public string KeyMembers { get; set; }

		/// <summary>
		/// Foto do grupo em memória.
		/// </summary>
		public string PhotoGroup { get; set; }

		/// <summary>
		/// Gera a chave da pasta.
		/// </summary>
		public static string FormatKey(string codInstallation, long keyNum)
		{
			// Key is the installation code, then "_f", then the text from NumberText.NextId, so
			// keys from different installations cannot collide on the numeric part alone.
			return $"{codInstallation}_f{NumberText.NextId(keyNum)}";
		}

		/// <summary>
		/// chave do grupo pai.
		/// </summary>
		public string KeyGroupParent { get; set; } = string.Empty;

		[IndexedAttribute]
		public string KeyGroupSource { get; set; }

		/// <summary>
		/// Tipo do grupo pai.
		/// </summary>
		public string IdTypeGroupSource { get; set; } = string.Empty;

		/// <summary>
		/// Data da última atualização.
		/// </summary>
		public DateTime DateUpdated { get; set; } = DateTime.Now;


		/// <summary>
		/// true: deletado do server
		/// </summary>
		[JsonIgnore]
		public bool IsDeletedFromServer { get; set; }

		private string _name = string.Empty;


		/// <summary>
		/// Nome do folder.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Comparing before trimming means a value differing only by surrounding spaces
				// still goes through SetProperty, which then sees the trimmed value.
				if (_name != value)
				{
					//Faz o trim para evitar esses bugs que vem do android que coloca espaço antes e depois do name com frequencia.
					SetProperty(ref _name, value == null ? string.Empty : value.Trim(), nameof(Name));
					// The search name is rebuilt from the trimmed value, so it always tracks the
					// stored name and never the raw input.
					NameToSearch = FuncUtil.GetDescriptionToLower(_name);

				}
			}
		}

		private string _description = string.Empty;


		/// <summary>
		/// Descrição do folder.
		/// </summary>
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				SetProperty(ref _description, value, nameof(Description));
			}
		}

		/// <summary>
		/// Ordem de apresentação.
		/// </summary>
		public int OrderFolder
		{
			get
			{
				return _orderFolder;
			}
			set
			{
				SetProperty(ref _orderFolder, value, nameof(OrderFolder));

			}
		}


		private string _jsonItems = string.Empty;


		/// <summary>
		/// Itens das pastas (arquivos, fotos, textos, etc).
		/// </summary>
		public string JsonItems
		{
			get
			{
				return _jsonItems;
			}
			set
			{
				SetProperty(ref _jsonItems, value, nameof(JsonItems));
			}
		}

		private string _owner = string.Empty;


		/// <summary>
		/// Chave do owner.
		/// </summary>
		public string Owner
		{
			get
			{
				// An empty stored owner falls back to the group admin looked up from KeyMembers on
				// every read, so this getter queries the data service and may differ from what was
				// set.
				if (string.IsNullOrEmpty(_owner))
				{
					return AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(KeyMembers);
				}
				else
				{
					return _owner;
				}
			}
			set
			{
				SetProperty(ref _owner, value, nameof(Owner));
			}
		}

		private string _ownerText = string.Empty;


		/// <summary>
		/// Nome do ownerText.
		/// </summary>
		public string OwnerText
		{
			get
			{
				return _ownerText;
			}
			set
			{
				SetProperty(ref _ownerText, value, nameof(OwnerText));

			}
		}


		public bool IsPersonalGroup { get; set; }


		/// <summary>
		/// Se true then mostra em forma de grid de imagens ou false: é feito carousel.
		/// </summary>
		public bool IsGrid
		{
			get
			{
				return _isGrid;
			}
			set
			{
				if (_isGrid != value)
				{
					SetProperty(ref _isGrid, value, nameof(IsGrid));
					// Mirrors IsCarousel; the inequality guard stops the two setters from
					// recursing into each other.
					if (value)
					{
						IsCarousel = false;
					}
				}
			}
		}

		/// <summary>
		/// Only admin can write, como grupos.
		/// </summary>
		public bool OnlyAdminCanWrite
		{
			get
			{
				// "Pub" folders keep their own flag; "Profile" folders are always admin-only; any
				// other source inherits from the parent group and defaults to admin-only when no
				// parent is attached.
				if (IdTypeGroupSource == "Pub")
				{
					return _onlyAdminCanWrite;
				}
				else if (IdTypeGroupSource == "Profile")
				{
					return true;
				}
				else
				{
					if (GroupParent != null)
					{
						return GroupParent.OnlyAdminCanWrite;
					}
					else
					{
						return true;
					}
				}
			}
			set
			{
				// Writes are kept only for "Pub" folders; for other sources the value is computed,
				// so setting it is ignored.
				if (IdTypeGroupSource == "Pub"
					&& _onlyAdminCanWrite != value)
				{
					SetProperty(ref _onlyAdminCanWrite, value, nameof(OnlyAdminCanWrite));
					// IsMessageEnabled depends on this flag, so the binding must be told to
					// re-read it.
					SetNotifyIsMessageEnabled();
				}
			}
		}

		public void SetNotifyIsMessageEnabled()
		{
			NotifyPropertyChanged(nameof(IsMessageEnabled));
		}

		private string _nameToSearch = string.Empty;


		/// <summary>
		/// Name TO MEMORY.
		/// </summary>
		[JsonIgnore]
		public string NameToSearch
		{
			get
			{
				return _nameToSearch;
			}
			set
			{
				SetChange(ref _nameToSearch, value);
			}
		}

		private string _keyMessage = string.Empty;


		/// <summary>
		/// vlaor da chave da msg ou chave da proposta etu.
		/// </summary>
		[JsonIgnore]
		public string KeyMessage
		{
			get
			{
				return _keyMessage;
			}
			set
			{
				SetChange(ref _keyMessage, value);
			}
		}

		private bool _accepted = true;


		[JsonIgnore]
		public bool Accepted
		{
			get
			{
				return _accepted;
			}
			set
			{
				SetPropertyInterface(ref _accepted, value, nameof(Accepted));
			}
		}

		/// <summary>
		/// Data do aviso do aviso, qdo o usuario cancela o aviso.
		/// controle para reaparecer o aviso.
		/// </summary>
		[JsonIgnore]
		public DateTime AcceptedDateAlert { get; set; } = DateTime.Today;

		[JsonIgnore]
		public bool AcceptedNotAlert { get; set; }

		[JsonIgnore]
		public int CountMessagesNew
		{
			get
			{
				return _countMessagesNew;
			}
			set
			{
				SetPropertyInterface(ref _countMessagesNew, value, nameof(CountMessagesNew));


			}
		}

		private string _stateMessage = string.Empty;


		/// <summary>
		/// @see StateMessageEnum.
		/// </summary>
		[JsonIgnore]
		public string StateMessage
		{
			get
			{
				return _stateMessage;
			}
			set
			{
				SetPropertyInterface(ref _stateMessage, value, nameof(StateMessage));


			}
		}

		[JsonIgnore]
		public DateTime? DateLastMessage
		{
			get
			{
				return _dateLastMessage;
			}
			set
			{
				SetPropertyInterface(ref _dateLastMessage, value, nameof(DateLastMessage));


			}
		}

		private string _lastMessage = string.Empty;


		/// <summary>
		/// Texto da última mensagem.
		/// </summary>
		[JsonIgnore]
		public string LastMessage
		{
			get
			{
				return _lastMessage;
			}
			set
			{
				SetPropertyInterface(ref _lastMessage, value, nameof(LastMessage));


			}
		}

		private bool _sawIt = true;


		/// <summary>
		/// True caso de sucesso a ultima msg true caso contrario false.
		/// </summary>
		[JsonIgnore]
		public bool SawIt
		{
			get
			{
				return _sawIt;
			}
			set
			{
				SetPropertyInterface(ref _sawIt, value, nameof(SawIt));
			}
		}

		private string _dateLastMessageText = string.Empty;


		/// <summary>
		/// texto formatado da hora da última mensagem local.
		/// </summary>
		[JsonIgnore, IgnoreAttribute]
		public string DateLastMessageText
		{
			get
			{
				return _dateLastMessageText;
			}
			set
			{
				SetPropertyInterface(ref _dateLastMessageText, value, nameof(DateLastMessageText));


			}
		}

		private string _photGroupLocal = string.Empty;


		/// <summary>
		/// Nome da imagem que esta no cache do device que será exibida.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public string PhotoGroupLocal
		{
			get
			{
				return _photGroupLocal;
			}
			set
			{
				SetPropertyInterface(ref _photGroupLocal, value, nameof(PhotoGroupLocal));


			}
		}

		private string _idTypeGroupWithSubType = string.Empty;


		/// <summary>
		/// Para repassar o tipo de grupo com o tipo do subtipo.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public string IdTypeGroupWithSubType
		{
			get
			{
				return _idTypeGroupWithSubType;
			}
			set
			{
				SetPropertyInterface(ref _idTypeGroupWithSubType, value, nameof(this.IdTypeGroupWithSubType));


			}
		}

		private bool _isImageVisible = true;

		[JsonIgnore, IgnoreAttribute]
		public bool IsImageVisible
		{
			get
			{
				return _isImageVisible;
			}
			set
			{
				SetPropertyInterface(ref _isImageVisible, value, nameof(IsImageVisible));


			}
		}

		private bool _isTextVisible = true;

		[JsonIgnore, IgnoreAttribute]
		public bool IsTextVisible
		{
			get
			{
				return _isTextVisible;
			}
			set
			{
				SetPropertyInterface(ref _isTextVisible, value, nameof(IsTextVisible));


			}
		}

		private string _textItem = string.Empty;


		/// <summary>
		/// texto a modificar.
		/// </summary>
		[JsonIgnore, IgnoreAttribute]
		public string TextItem
		{
			get
			{
				return _textItem;
			}
			set
			{
				SetPropertyInterface(ref _textItem, value, nameof(TextItem));


			}
		}

		[IgnoreAttribute, JsonIgnore]
		public bool IsMessageEnabled
		{
			get
			{
				// A folder deleted on the server never accepts new messages, whatever the
				// ownership.
				if (IsDeletedFromServer)
				{
					return false;
				}
				//Se for profile então não tem owner.
				if (IdTypeGroupSource == "Profile")
				{
					// Profile folders allow posting only to their owner; the admin fallback below
					// does not apply to them.
					return (this.Owner == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser);
				}
				//Se não OnlyAdminCanWrite então livre.
				else if (!OnlyAdminCanWrite)
				{
					return true;
				}
				else
				{
					//Se OnlyAdminCanWrite então true se caso seja o ouwer.
					if (this.Owner == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser)
					{
						return true;
					}
					//Caso contrario dar acesso apenas ao admin.
					else if (AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(this.KeyMembers) == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
		}


		/// <summary>
		/// Guarda em memória o Group em si para se ter certeza que uum filho não possa bloquear a mudança dos atributos do páis.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public IGroup GroupParent
		{
			get
			{
				return _groupParent;
			}
			set
			{
				_groupParent = value;
			}
		}


		[IgnoreAttribute, JsonIgnore]
		public UserProfile UserProfileParent
		{
			get
			{
				return _userProfileParent;
			}
			set
			{
				_userProfileParent = value;
			}
		}

		/// <summary>
		/// Se true então a listgem ret [e somente admin que vê os participantes.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public bool MembershipListIsPrivate
		{
			get
			{
				//Se foi publico, então admin será visualizado, como se fosse privado.
				if (IdTypeGroupSource == "Pub")
				{
					return true;
				}
				else
				{
					if (GroupParent != null)
					{
						return GroupParent.MembershipListIsPrivate;
					}
					else
					{
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Caso true então encontrado por login filter ou afins em grupos publicos.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public bool IsPublic
		{
			get
			{
				if (GroupParent != null)
				{
					return GroupParent.IsPublic;
				}
				else
				{
					return false;
				}
			}
		}

		[IgnoreAttribute, JsonIgnore]
		public bool NeedAcceptance
		{
			get
			{
				if (GroupParent != null)
				{
					return GroupParent.NeedAcceptance;
				}
				else if (!string.IsNullOrEmpty(KeyGroupParent))
				{

					Group groupParent = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetGroup(KeyGroupParent);
					if (groupParent == null)
					{
						return true;
					}
					return groupParent.NeedAcceptance;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// True: libera os chats de icone, status e preview de msg.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public bool SendMessages
		{
			get
			{
				if (GroupParent != null)
				{
					return GroupParent.SendMessages;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Caso true a pasta é publica.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public bool SendFolders
		{
			get
			{
				if (GroupParent != null)
				{
					return GroupParent.SendFolders;
				}
				else if (this.UserProfileParent != null)
				{
					return this.UserProfileParent.SendFolders;
				}
				else
				{
					return true;
				}
			}
		}

		[IgnoreAttribute, JsonIgnore]
		public bool SendMeetings
		{
			get
			{
				if (GroupParent != null)
				{
					return GroupParent.SendMeetings;
				}
				else
				{
					return true;
				}
			}
		}


		/// <summary>
		/// Assigna os valores locais da imagem vinda do servidor, mais ainda não baixada.
		/// </summary>
		public void AssignPhotoGroupLocal(bool reinit)
		{
			///Se reinit inicializar as variaveis de outra forma não.
			if (reinit)
			{
				PhotoGroupLocal = string.Empty;
				TextItem = string.Empty;
			}

			// Empty JSON means no items, so the default folder image is shown instead of text.
			if (string.IsNullOrEmpty(JsonItems))
			{
				TextItem = string.Empty;
				PhotoGroupLocal = IMAGE_FOLDER_DEFAULT;

				IsImageVisible = true;
				IsTextVisible = false;
				return;
			}

			// Throws on malformed JSON; a literal "null" would leave the list null and fail on the
			// query below.
			List<FolderItem> folderItems = JsonConvert.DeserializeObject<List<FolderItem>>(this.JsonItems);

			// Only items with a non-empty source count, so blank items never become the thumbnail.
			var firstItem = folderItems
				.Where(i => !string.IsNullOrEmpty(i.ItemSource))
				.FirstOrDefault();

			if (firstItem != null)
			{

				///Imágens ja vem do servidor, quando das msgs dando garantia que haverá.
				if (firstItem.TypeItem == FolderItemEnum.GetFolderItemImageId())
				{
					TextItem = string.Empty;
					// The image path is built from the folder key and the item file name; if the
					// file is not yet downloaded the default image is shown.
					PhotoGroupLocal = Path.Combine(GroupNewViewModel.DirectoryImagesFolder(KeyGroup), firstItem.ItemSource);
					///se não existir então coloca o default.
					if (!File.Exists(PhotoGroupLocal))
					{
						PhotoGroupLocal = IMAGE_FOLDER_DEFAULT;
					}
					IsImageVisible = true;
					IsTextVisible = false;
					return;
				}
				if (firstItem.TypeItem == FolderItemEnum.GetFolderItemLocationId())
				{
					///Faz parse
					var location = LocationPelican.GetBodyMessage(firstItem.ItemSourceComplement);
					// Only the first part of the parsed location is shown as preview text.
					TextItem = location.Item1;
					PhotoGroupLocal = string.Empty;
					IsImageVisible = false;
					IsTextVisible = true;
				}
				else
				{
					TextItem = firstItem.TextToShow;
					PhotoGroupLocal = string.Empty;
					IsImageVisible = false;
					IsTextVisible = true;
				}
			}
			else
			{
				TextItem = string.Empty;
				PhotoGroupLocal = IMAGE_FOLDER_DEFAULT;
				IsImageVisible = true;
				IsTextVisible = false;
			}
		}

		private string _isSelected = "1";


		/// <summary>
		/// "1": not selected "2" selected.
		/// </summary>
		[JsonIgnore, IgnoreAttribute]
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
		[JsonIgnore, IgnoreAttribute]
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

		/// <summary>
		///Caso childView. Guarda a data do day para o calendario.
		/// </summary>
		[JsonIgnore, IgnoreAttribute]
		public DateTime WhenDay
		{
			get
			{
				return _whenDay;
			}
			set
			{
				SetPropertyInterface(ref _whenDay, value, nameof(WhenDay));


			}
		}

		/// <summary>
		///Caso childView. Se false, então grayed.
		/// </summary>
		[JsonIgnore, IgnoreAttribute]
		public bool IsChecked
		{
			get
			{
				return _isChecked;
			}
			set
			{
				SetPropertyInterface(ref _isChecked, value, nameof(IsChecked));


			}
		}

		private string _imageGroupLocal = string.Empty;

		/// <summary>
		/// Values cave: default mente será o icone padrão do pelican, no futuro poderá
		/// ser implementado que permita se baixar o icone principal ou outra imágem
		/// para compor o timeline.
		/// </summary>
		[JsonIgnore, IgnoreAttribute]
		public string ImageGroupLocal
		{
			get
			{
				return _imageGroupLocal;
			}
			set
			{
				SetPropertyInterface(ref _imageGroupLocal, value, nameof(ImageGroupLocal));


			}
		}

		private string _iconTypeTask = string.Empty;


		/// <summary>
		/// Icone do tipo de tarefa.
		/// </summary>
		[JsonIgnore, IgnoreAttribute]
		public string IconTypeTask
		{
			get
			{
				return _iconTypeTask;
			}
			set
			{
				SetPropertyInterface(ref _iconTypeTask, value, nameof(IconTypeTask));


			}
		}

		private bool _isCarousel = true;


		/// <summary>
		/// Se true então mostra em forma de carousel de imagens.
		/// </summary>
		[JsonIgnore, IgnoreAttribute]
		public bool IsCarousel
		{
			get
			{
				return _isCarousel;
			}
			set
			{
				if (_isCarousel != value)
				{

					SetPropertyInterface(ref _isCarousel, value, nameof(IsCarousel));
					// Grid and carousel are exclusive: turning one on clears the other; turning
					// one off leaves the other unchanged.
					if (value)
					{
						IsGrid = false;
					}
				}
			}
		}


		/// <summary>
		///permite repassar os topicos na forma id para memoria para a query funcionar bem
		///apenas para montar na hora a raiz da query.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public string TopicPersonalIds { get; set; }

		/// <summary>
		///permite repassar os topicos na forma texto para memoria para a query funcionar bem
		///apenas para montar na hora a raiz da query.
		/// </summary>
		[IgnoreAttribute, JsonIgnore]
		public string TopicPersonalText { get; set; }

		[JsonIgnore, IgnoreAttribute]
		public double FolderHeight
		{
			get
			{
				// Windows wider than 600 show three folders per row, otherwise two; e.g. width 900
				// gives 300, width 500 gives 250.
				if (GroupFoldersViewModel.WidthWindow > 600)
				{
					return GroupFoldersViewModel.WidthWindow / 3;
				}
				else
				{
					return GroupFoldersViewModel.WidthWindow / 2;
				}
			}
		}

		[JsonIgnore, IgnoreAttribute]
		public double FolderHeightItemList
		{
			get
			{
				// Leaves 24 units below the folder for the list item; e.g. height 250 gives 226.
				return this.FolderHeight - 24;
			}
		}

		/// <summary>
		/// Caso tenha vindo inicializado de um searchBar, ele precisa 
		/// ser atualizado mesmo sendo readonly.
		/// </summary>
		public void CopyData(Folder groupNew, bool assignPhoto)
		{
			Name = groupNew.Name;
			Description = groupNew.Description;

			PhotoGroup = groupNew.PhotoGroup;
			OrderFolder = groupNew.OrderFolder;
			JsonItems = groupNew.JsonItems;
			// Reading the source Owner may return its admin fallback, which is then stored here as
			// an explicit owner.
			Owner = groupNew.Owner;
			OwnerText = groupNew.OwnerText;

			KeyGroupSource = groupNew.KeyGroupSource;
			// Must be copied before OnlyAdminCanWrite, because that setter accepts values only
			// when the source is "Pub".
			IdTypeGroupSource = groupNew.IdTypeGroupSource;
			IsDeletedFromServer = groupNew.IsDeletedFromServer;

			IsPersonalGroup = groupNew.IsPersonalGroup;

			UserProfileParent = groupNew.UserProfileParent;
			GroupParent = groupNew.GroupParent;
			// Notified before OnlyAdminCanWrite is copied below; its setter notifies again only
			// for "Pub" folders whose value changes.
			SetNotifyIsMessageEnabled();


			DateUpdated = groupNew.DateUpdated;
			SawIt = groupNew.SawIt;
			IsGrid = groupNew.IsGrid;
			IsCarousel = groupNew.IsCarousel;
			OnlyAdminCanWrite = groupNew.OnlyAdminCanWrite;

			if (assignPhoto)
			{
				// Reinit clears the preview first, so stale image or text from the previous data
				// does not survive.
				this.AssignPhotoGroupLocal(true);
			}
		}
	}
}
