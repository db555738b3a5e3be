/*
 * Builds the main window's layout and connects its menus, toolbar buttons and messenger messages
 * to handlers. The layout is a menu bar, a toolbar of three insert-mode buttons, a side pane with
 * the walls and overlays grids and a search box, and a status bar. Most handlers either change the
 * shared State.Instance and CommunicationManager.SessionData objects, open a modal window, or call
 * the server API and the SignalR hub connection. Campaign and map menu items start disabled and
 * are enabled in stages: login enables them first, then campaign selection, then map opening.
 * Opening a map stores its ids, fetches it from the server, makes sure the hub connection is
 * started, joins the session and replaces the session data.
 */
using AsyncAwaitBestPractices;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Myra.Graphics2D;
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.UI;
using Myra.Graphics2D.UI.File;
using Myra.Graphics2D.UI.Properties;
using Sledgemapper.Messages;
using Sledgemapper.Shared.Entities;
using System;
using System.IO;
using TinyMessenger;

namespace Sledgemapper.UI
{
	/// <summary>
	/// Root vertical stack whose rows are the menu, the toolbar, the side pane and the status bar,
	/// in the order BuildUI adds them.
	/// </summary>
	public class MainWidget : VerticalStackPanel
	{
		/// <summary>
		/// Every public widget field is created by BuildUI, so each one is null until BuildUI has
		/// run; both constructors call it first.
		/// </summary>
		public MenuItem MenuFileLoad;
		public MenuItem MenuFileSave;
		public MenuItem MenuFileSettings;
		public MenuItem MenuFileQuit;
		public MenuItem MenuFile;
		public MenuItem MenuConnectLogin;
		public MenuItem MenuCampaingNew;
		public MenuItem MenuCampaignOpen;
		public MenuItem MenuCampaignPlayers;
		public MenuItem MenuMapNew;
		public MenuItem MenuMapOpen;
		public MenuItem MenuConnectSync;
		public MenuItem MenuConnectUpload;
		public MenuItem MenuViewShowNotes;
		public MenuItem MenuViewShowCellNUmbers;
		public MenuItem MenuViewCenterOnSelection;
		public MenuItem MenuHelpAbout;
		/// <summary>
		/// Holds the File, Connect, Campaign, Map, View and Help menus, in that order.
		/// </summary>
		public HorizontalMenu _mainMenu;
		public ImageTextButton BtnToolbarLine;
		public ImageTextButton BtnToolbarRoom;
		public ImageTextButton BtnToolbarDelete;
		/// <summary>
		/// ClearSelection walks this panel's children, so any widget added here loses its border
		/// whenever a toolbar button is chosen.
		/// </summary>
		public HorizontalStackPanel Toolbar;
		/// <summary>
		/// Columns and rows are fixed 40-pixel squares with 8-pixel spacing; ClearSelection resets
		/// the border of every child in this grid.
		/// </summary>
		public Grid GridWalls;
		public Grid GridOverlays;
		public ScrollViewer ScrOverlay;
		public TextBox TxtOverlaySearch;
		/// <summary>
		/// The four status labels start as "Disconnected" or "n/a" and are rewritten only by the
		/// messenger and connection handlers below.
		/// </summary>
		public Label lblConnectionStatus;
		public Label lblUsername;
		public Label lblCampaign;
		public Label lblMap;

		/// <summary>
		/// Builds the layout only: no messenger subscriptions or click handlers are attached, and
		/// the three service properties stay unset.
		/// </summary>
		public MainWidget()
		{
			BuildUI();
		}

		/// <summary>
		/// These are get-only properties, so they can be set only in the constructor and are never
		/// replaced afterward.
		/// </summary>
		private CommunicationManager CommunicationManager { get; }
		private TinyMessengerHub Messenger { get; }
		private GameWindow Window { get; }

		/// <summary>
		/// BuildUI must run before the event wiring below, because every menu item and button it
		/// subscribes to is created there.
		/// </summary>
		public MainWidget(CommunicationManager communicationManager, TinyMessengerHub messenger, GameWindow window)
		{
			BuildUI();

			this.CommunicationManager = communicationManager;
			this.Window = window;
			this.Messenger = messenger;
			Messenger.Subscribe<LoginSuccesfulMessage>(OnLoginSuccesfulMessage);
			Messenger.Subscribe<SignalrConnectionUpdateMessage>(OnSignalrConnectionUpdateMessage);
			Messenger.Subscribe<MapOpenedMessage>(OnMapOpenedMessage);
			Messenger.Subscribe<CenterOnTileMessage>(OnCenterOnTileMessage);
			Messenger.Subscribe<CampaignSelectedMessage>(OnCampaignSelectedMessage);
			Messenger.Subscribe<ErrorMessage>(OnErrorMessage);

			MenuConnectLogin.Selected += OnMenuConnectLoginSelected;
			MenuConnectSync.Selected += OnMenuConnectSyncSelected;
			MenuFileLoad.Selected += OnMenuFileLoadSelected;
			MenuFileSave.Selected += OnMenuFileSaveSelected;
			MenuFileSettings.Selected += OneMenuFileSettingsSelected;
			MenuConnectUpload.Selected += OnMenuConnectUploadSelected;
			MenuViewCenterOnSelection.Selected += OnMenuViewCenterOnSelectionSelected;
			MenuViewShowCellNUmbers.Selected += OnMenuViewShowCellNUmbersSelected;
			MenuViewShowNotes.Selected += OnMenuViewNotesSelected;
			MenuCampaingNew.Selected += OnMenuCampaignNew;
			MenuCampaignOpen.Selected += OnMenuCampaignOpen;
			MenuCampaignPlayers.Selected += OnMenuCampaignPlayersSelected;
			MenuMapOpen.Selected += OnMenuMapOpen;
			MenuMapNew.Selected += OnMenuMapNew;
			// Quit ends the game through the Game instance registered with Myra, not through this
			// widget.
			MenuFileQuit.Selected += (s, e) => Myra.MyraEnvironment.Game.Exit();
			MenuHelpAbout.Selected += (s, e) => new Label { Text = "Sledgemapper", Padding = new Thickness(20) }.ShowInModalWindow(Desktop, "About");

			// Until login, sync and upload stay disabled, along with every campaign and map item.
			// The login, campaign-selected and map-opened handlers enable them in that order, and
			// each guarded handler returns early while its item is disabled.
			MenuConnectSync.Enabled = false;
			MenuConnectUpload.Enabled = false;

			MenuCampaignOpen.Enabled = false;
			MenuCampaignPlayers.Enabled = false;
			MenuCampaingNew.Enabled = false;

			MenuMapNew.Enabled = false;
			MenuMapOpen.Enabled = false;

			// Each toolbar button sets State.Instance.InsertMode and marks itself as the selected
			// button.
			BtnToolbarLine.Click += OnBtnToolbarLinClicked;
			BtnToolbarRoom.Click += OnBtnToolbarRoomClicked;
			BtnToolbarDelete.Click += OnBtnToolbarDeleteClicked;
		}

		/// <summary>
		/// Reads the selected tile from the shared state and centers the view on it through
		/// CenterOnTile.
		/// </summary>
		private void CenterOnSelectedTile()
		{
			CenterOnTile(State.Instance.SelectedTile.X, State.Instance.SelectedTile.Y);
		}

		/// <summary>
		/// Sets State.Instance.ViewportCenter so that tile (x, y) is drawn at a target point. That
		/// point lies at half the window height, and at half the window width plus 100, each less
		/// half a tile. Integer division truncates each half.
		/// </summary>
		private void CenterOnTile(int x, int y)
		{
			var center = new Point((Window.ClientBounds.Width + 200) / 2 - State.Instance.TileSize / 2, (Window.ClientBounds.Height) / 2 - State.Instance.TileSize / 2);

			// Calculate offset
			var xOffset = center.X - x * State.Instance.TileSize - State.Instance.ViewportCenter.X;
			// The offset is the target point minus the tile's pixel position minus the current
			// viewport center.
			var yOffset = center.Y - y * State.Instance.TileSize - State.Instance.ViewportCenter.Y;

			// Adding the offset cancels the old viewport value, so the result equals the target
			// point minus the tile times the tile size, with Z kept. Example: a 1000x800 window
			// and a tile size of 30 give the target point (585, 385). Tile (10, 5) then gives a
			// viewport center of (285, 235).
			State.Instance.ViewportCenter = new Vector3(State.Instance.ViewportCenter.X + xOffset, State.Instance.ViewportCenter.Y + yOffset, State.Instance.ViewportCenter.Z);
		}

		/// <summary>
		/// Removes the border brush from every child of both grids and the toolbar, so that at most
		/// one toolbar button stays highlighted.
		/// </summary>
		public void ClearSelection()
		{
			ClearSelection(GridWalls);
			ClearSelection(GridOverlays);
			ClearSelection(Toolbar);
		}

		/// <summary>
		/// Only the Border brush is cleared; BorderThickness is left as it was.
		/// </summary>
		private void ClearSelection(Grid grid)
		{
			foreach (var widget in grid.Widgets)
			{
				widget.Border = null;
			}
		}
		/// <summary>
		/// This overload is the same loop for the toolbar's panel type.
		/// </summary>
		private void ClearSelection(HorizontalStackPanel grid)
		{
			foreach (var widget in grid.Widgets)
			{
				widget.Border = null;
			}
		}

		private void EditNote(Note note)
		{
			State.Instance.SelectedNote = new Note
			{
				X = note.X,
				Y = note.Y,
				Text = note.Text
			};
			new NoteWindow(CommunicationManager, note).ShowInModalWindow(Desktop, $" Note on { note.X}:{ note.Y}");
		}

		/// <summary>
		/// ClearSelection must run before the red border is set, or it would erase the highlight
		/// just applied to the clicked button. The cast assumes the sender is a toolbar button,
		/// which holds because this handler is attached only to BtnToolbarDelete.
		/// </summary>
		private void OnBtnToolbarDeleteClicked(object sender, EventArgs e)
		{
			State.Instance.InsertMode = InsertMode.NewDelete;
			ClearSelection();
			((ImageTextButton)sender).Border = new SolidBrush(Color.Red);
			((ImageTextButton)sender).BorderThickness = new Thickness(2);
		}

		/// <summary>
		/// Same steps as the delete button, selecting line insert mode; it is attached only to
		/// BtnToolbarLine.
		/// </summary>
		private void OnBtnToolbarLinClicked(object sender, EventArgs e)
		{
			State.Instance.InsertMode = InsertMode.NewLine;
			ClearSelection();
			((ImageTextButton)sender).Border = new SolidBrush(Color.Red);
			((ImageTextButton)sender).BorderThickness = new Thickness(2);
		}

		/// <summary>
		/// Same steps again for room insert mode; it is attached only to BtnToolbarRoom.
		/// </summary>
		private void OnBtnToolbarRoomClicked(object sender, EventArgs e)
		{
			State.Instance.InsertMode = InsertMode.NewRoom;
			ClearSelection();
			((ImageTextButton)sender).Border = new SolidBrush(Color.Red);
			((ImageTextButton)sender).BorderThickness = new Thickness(2);
		}

		/// <summary>
		/// The campaign name is read from State.Instance rather than from the message, so the state
		/// must already hold it when this message is published. Selecting a campaign enables map
		/// creation, map opening and the player list.
		/// </summary>
		private void OnCampaignSelectedMessage(CampaignSelectedMessage obj)
		{
			this.lblCampaign.Text = State.Instance.CampaignName;
			this.MenuMapNew.Enabled = true;
			this.MenuMapOpen.Enabled = true;
			this.MenuCampaignPlayers.Enabled = true;
		}

		/// <summary>
		/// Centers on the coordinates carried by the message, with the same arithmetic as centering
		/// on the selected tile.
		/// </summary>
		private void OnCenterOnTileMessage(CenterOnTileMessage obj)
		{
			CenterOnTile(obj.X, obj.Y);
		}

		/// <summary>
		/// Shows the message text as a toast on the desktop rather than in a modal window.
		/// </summary>
		private void OnErrorMessage(ErrorMessage obj)
		{
			new ErrorWindow(obj.Message).Toast(Desktop);
		}

		/// <summary>
		/// The property grid edits Settings.Instance directly, so changes apply to that shared
		/// object while the window is open, with no separate save step here.
		/// </summary>
		private void OneMenuFileSettingsSelected(object sender, EventArgs e)
		{
			PropertyGrid propertyGrid = new PropertyGrid
			{
				Object = Settings.Instance,
				Width = 350
			};

			Window window = new Window
			{
				Title = "Object Editor",
				Content = propertyGrid
			};
			window.ShowModal(Desktop);
		}

		/// <summary>
		/// Login enables creating and opening campaigns. Null initials show as empty text rather
		/// than keeping "n/a".
		/// </summary>
		private void OnLoginSuccesfulMessage(LoginSuccesfulMessage obj)
		{
			this.MenuCampaignOpen.Enabled = true;
			this.MenuCampaingNew.Enabled = true;
			this.lblUsername.Text = obj.Initials ?? "";
		}

		/// <summary>
		/// Attached to SessionData in OnMapOpenedMessage; each added entity is queued for the
		/// server with TileAction.Add.
		/// </summary>
		private void OnMapEntityAdded(object sender, MapEntityAddedEventArgs e)
		{
			CommunicationManager.Enqueue(e.MapEntity, TileAction.Add);
		}

		/// <summary>
		/// The matching handler for deletions queues the entity with TileAction.Delete.
		/// </summary>
		private void OnMapEntityDeleted(object sender, MapEntityDeletedEventArgs e)
		{
			this.CommunicationManager.Enqueue(e.MapEntity, TileAction.Delete);
		}

		/// <summary>
		/// The map id and name are copied into both State.Instance and SessionData before anything
		/// is awaited. The server fetch below reads State.Instance.MapId.
		/// </summary>
		private async void OnMapOpenedMessage(MapOpenedMessage obj)
		{
			this.lblMap.Text = obj.MapName;
			State.Instance.MapId = obj.MapId;
			State.Instance.MapName = obj.MapName;
			CommunicationManager.SessionData.SessionName = obj.MapName;
			CommunicationManager.SessionData.SessionId = obj.MapId;
			this.MenuConnectSync.Enabled = true;
			this.MenuConnectUpload.Enabled = true;

			// Removing the handlers before adding them means opening several maps leaves one
			// subscription of each, so every change is queued once and not once per opened map.
			CommunicationManager.SessionData.MapEntityAdded -= OnMapEntityAdded;
			CommunicationManager.SessionData.MapEntityDeleted -= OnMapEntityDeleted;

			CommunicationManager.SessionData.MapEntityAdded += OnMapEntityAdded;
			CommunicationManager.SessionData.MapEntityDeleted += OnMapEntityDeleted;

			// Fetches the map using the campaign id already in State.Instance and the map id set
			// just above.
			var serverMap = await CommunicationManager.Api.GetMap(State.Instance.CampaignId, State.Instance.MapId);
			
			// A start or reconnect already under way (the new-map dialog asks for one) is waited
			// for; the connection is started only when it is then disconnected, because StartAsync
			// on a connection that is running or starting throws.
			while (CommunicationManager.Connection.State == HubConnectionState.Connecting
				|| CommunicationManager.Connection.State == HubConnectionState.Reconnecting)
			{
				await System.Threading.Tasks.Task.Delay(50);
			}
			if (CommunicationManager.Connection.State == HubConnectionState.Disconnected)
			{
				await CommunicationManager.Connection.StartAsync();
			}
			// Refreshes the status label from whatever state the connection reached after the wait
			// and the optional start.
			UpdateConnectionState(CommunicationManager.Connection);

			// Joins the hub session for this map; the returned bool is awaited but not inspected.
			await CommunicationManager.Connection?.InvokeAsync<bool>("JoinSession", State.Instance.MapId);

			// The server's collections replace the six session collections only after the session
			// has been joined.
			CommunicationManager.SessionData.Overlays = serverMap.Overlays;
			CommunicationManager.SessionData.Map = serverMap.Map;
			CommunicationManager.SessionData.Walls = serverMap.Walls;
			CommunicationManager.SessionData.Notes = serverMap.Notes;
			CommunicationManager.SessionData.Lines = serverMap.Lines;
			CommunicationManager.SessionData.Rooms = serverMap.Rooms;
		}

		/// <summary>
		/// The as-cast lets a sender that is not a MenuItem through, so the window can be opened
		/// from elsewhere; only a disabled menu item is refused.
		/// </summary>
		private void OnMenuCampaignNew(object sender, EventArgs e)
		{
			var menu = sender as MenuItem;
			if (menu != null && menu.Enabled == false)
			{
				return;
			}

			new CampaignWindow(CommunicationManager, Messenger).ShowInModalWindow(Desktop, "New campaign");
		}

		/// <summary>
		/// The campaign list is shown only when LoadCampaigns reports true, so nothing appears on a
		/// false result.
		/// </summary>
		private async void OnMenuCampaignOpen(object sender, EventArgs e)
		{
			if (((MenuItem)sender).Enabled == false)
			{
				return;
			}

			var content = new CampaignList(this.CommunicationManager, this.Messenger);
			if (await content.LoadCampaigns())
			{
				content.ShowInModalWindow(Desktop, "Campaigns");
			}
		}

		/// <summary>
		/// Same pattern for players: the list window opens only after LoadPlayers returns true.
		/// </summary>
		private async void OnMenuCampaignPlayersSelected(object sender, EventArgs e)
		{
			if (((MenuItem)sender).Enabled == false)
			{
				return;
			}

			var content = new PlayerList(this.CommunicationManager);
			if (await content.LoadPlayers())
			{
				content.ShowInModalWindow(Desktop, "Players");
			}
		}

		/// <summary>
		/// Not gated on Enabled: login is always available and hosts LoginRegisterWindow in a plain
		/// modal window.
		/// </summary>
		private void OnMenuConnectLoginSelected(object sender, EventArgs e)
		{
			var window = new Window
			{
				Title = "Login"
			};

			var content = new LoginRegisterWindow(CommunicationManager, Messenger);
			window.Content = content;

			window.ShowModal(Desktop);
		}

		/// <summary>
		/// Re-fetches the open map and replaces the same six collections as OnMapOpenedMessage,
		/// without touching the hub connection or the event subscriptions.
		/// </summary>
		private async void OnMenuConnectSyncSelected(object sender, EventArgs e)
		{
			if (((MenuItem)sender).Enabled == false)
			{
				return;
			}

			var serverMap = await CommunicationManager.Api.GetMap(State.Instance.CampaignId, State.Instance.MapId);

			CommunicationManager.SessionData.Overlays = serverMap.Overlays;
			CommunicationManager.SessionData.Map = serverMap.Map;
			CommunicationManager.SessionData.Walls = serverMap.Walls;
			CommunicationManager.SessionData.Notes = serverMap.Notes;
			CommunicationManager.SessionData.Lines = serverMap.Lines;
			CommunicationManager.SessionData.Rooms = serverMap.Rooms;
		}

		/// <summary>
		/// Sends the whole SessionData to the server as a snapshot of the current map id.
		/// </summary>
		private async void OnMenuConnectUploadSelected(object sender, EventArgs e)
		{
			if (((MenuItem)sender).Enabled == false)
			{
				return;
			}

			await CommunicationManager.Api.SaveSnapshot(CommunicationManager.SessionData, State.Instance.MapId);
		}

		private void OnMenuFileLoadSelected(object sender, EventArgs e)
		{
			var dialog = new FileDialog(FileDialogMode.OpenFile)
			{
				Filter = "*.map"
			};
			// Reading happens only when the dialog closes with a positive Result, so cancelling
			// leaves the session data unchanged.
			dialog.Closed += (s, a) =>
			{
				if (!dialog.Result)
				{
					return;
				}

				using (var stream = File.OpenText(dialog.FilePath))
				{
					// The file holds a Session serialized with Newtonsoft.Json, as written by the
					// save handler. Map, overlays, walls, notes, rooms and lines are copied, and the
					// players, pings, session name and session id keep their current values.
					var session = (Session)new Newtonsoft.Json.JsonSerializer().Deserialize(stream, typeof(Session));
					CommunicationManager.SessionData.Map = session.Map;
					CommunicationManager.SessionData.Overlays = session.Overlays;
					CommunicationManager.SessionData.Walls = session.Walls;
					CommunicationManager.SessionData.Notes = session.Notes;
					CommunicationManager.SessionData.Rooms = session.Rooms;
					CommunicationManager.SessionData.Lines = session.Lines;
				}
			};
			dialog.ShowModal(Desktop);
		}

		/// <summary>
		/// File.CreateText creates the chosen file or overwrites an existing one.
		/// </summary>
		private void OnMenuFileSaveSelected(object sender, EventArgs e)
		{
			var dialog = new FileDialog(FileDialogMode.SaveFile)
			{
				Filter = "*.map"
			};
			// Writing happens only when the dialog closes with a positive Result.
			dialog.Closed += (s, a) =>
			{
				if (!dialog.Result)
				{
					return;
				}

				using (var stream = File.CreateText(dialog.FilePath))
				{
					// The entire session data object is written as JSON, including the players,
					// pings, session name and session id, which the load handler does not read back.
					new Newtonsoft.Json.JsonSerializer().Serialize(stream, CommunicationManager.SessionData);
				}
			};
			dialog.ShowModal(Desktop);
		}

		/// <summary>
		/// Same guard as creating a campaign: only a disabled MenuItem sender is refused.
		/// </summary>
		private void OnMenuMapNew(object sender, EventArgs e)
		{
			var menu = sender as MenuItem;
			if (menu != null && menu.Enabled == false)
			{
				return;
			}

			new MapWindow(CommunicationManager, Messenger).ShowInModalWindow(Desktop, "New map");
		}

		/// <summary>
		/// Same pattern as opening a campaign: the map list opens only after LoadMaps returns true.
		/// </summary>
		private async void OnMenuMapOpen(object sender, EventArgs e)
		{
			if (((MenuItem)sender).Enabled == false)
			{
				return;
			}

			var content = new MapList(this.CommunicationManager, this.Messenger);
			if (await content.LoadMaps())
			{
				content.ShowInModalWindow(Desktop, "Maps");
			}
		}

		private void OnMenuViewCenterOnSelectionSelected(object sender, EventArgs e)
		{
			CenterOnSelectedTile();
		}

		/// <summary>
		/// Opens the note list each time it is chosen; nothing in State.Instance is toggled.
		/// </summary>
		private void OnMenuViewNotesSelected(object sender, EventArgs e)
		{
			new NoteList(CommunicationManager, Messenger).ShowInModalWindow(Desktop, "Notes");
		}
		/// <summary>
		/// Flips the shared flag, so each selection alternates between showing and hiding cell
		/// numbers.
		/// </summary>
		private void OnMenuViewShowCellNUmbersSelected(object sender, EventArgs e)
		{
			State.Instance.ShowCellNumbers = !State.Instance.ShowCellNumbers;
		}

		/// <summary>
		/// The label reads "Connecting" while StartAsync is awaited, then shows the state the
		/// connection ended in.
		/// </summary>
		private async void OnSignalrConnectionUpdateMessage(SignalrConnectionUpdateMessage obj)
		{
			lblConnectionStatus.Text = "Connecting";
			await CommunicationManager.Connection.StartAsync();
			UpdateConnectionState(CommunicationManager.Connection);
		}

		/// <summary>
		/// Maps each of the four hub connection states to the same word in the status label.
		/// </summary>
		private void UpdateConnectionState(HubConnection connection)
		{
			switch (connection.State)
			{
				case HubConnectionState.Connected:
					this.lblConnectionStatus.Text = "Connected";
					break;

				case HubConnectionState.Connecting:
					this.lblConnectionStatus.Text = "Connecting";
					break;

				case HubConnectionState.Disconnected:
					this.lblConnectionStatus.Text = "Disconnected";
					break;

				case HubConnectionState.Reconnecting:
					this.lblConnectionStatus.Text = "Reconnecting";
					break;
			}
		}

		/// <summary>
		/// Creates every widget and places it in the tree. Menu shortcut texts are only the strings
		/// shown beside the items, and several repeat, such as Ctrl+O and Ctrl+N.
		/// </summary>
		private void BuildUI()
		{
			MenuFileLoad = new MenuItem();
			MenuFileLoad.Text = "&Load";
			MenuFileLoad.ShortcutText = "Ctrl+L";
			MenuFileLoad.Id = "MenuFileLoad";

			MenuFileSave = new MenuItem();
			MenuFileSave.Text = "&Save";
			MenuFileSave.ShortcutText = "Ctrl+S";
			MenuFileSave.Id = "MenuFileSave";

			var fileSeparator1 = new MenuSeparator();

			MenuFileSettings = new MenuItem();
			MenuFileSettings.Text = "S&ettings";
			MenuFileSettings.ShortcutText = "Ctrl+E";
			MenuFileSettings.Id = "MenuFileSettings";

			var fileSeparator2 = new MenuSeparator();

			MenuFileQuit = new MenuItem();
			MenuFileQuit.Text = "&Quit";
			MenuFileQuit.ShortcutText = "Ctrl+Q";
			MenuFileQuit.Id = "MenuFileQuit";

			MenuFile = new MenuItem();
			MenuFile.Text = "&File";
			MenuFile.Id = "MenuFile";
			MenuFile.Items.Add(MenuFileLoad);
			MenuFile.Items.Add(MenuFileSave);
			MenuFile.Items.Add(fileSeparator1);
			MenuFile.Items.Add(MenuFileSettings);
			MenuFile.Items.Add(fileSeparator2);
			MenuFile.Items.Add(MenuFileQuit);

			MenuConnectLogin = new MenuItem();
			MenuConnectLogin.Text = "L&ogin";
			MenuConnectLogin.ShortcutText = "Ctrl+O";
			MenuConnectLogin.Id = "MenuConnectLogin";

			// The Connect menu holds only Login; Sync and Upload are placed under the Map menu.
			var menuConnect = new MenuItem();
			menuConnect.Text = "&Connect";
			menuConnect.Items.Add(MenuConnectLogin);

			MenuCampaingNew = new MenuItem();
			MenuCampaingNew.Text = "&New";
			MenuCampaingNew.ShortcutText = "Ctrl+N";
			MenuCampaingNew.Id = "MenuCampaingNew";

			MenuCampaignOpen = new MenuItem();
			MenuCampaignOpen.Text = "&Open";
			MenuCampaignOpen.ShortcutText = "Ctrl+O";
			MenuCampaignOpen.Id = "MenuCampaignOpen";

			var campaignSeparator = new MenuSeparator();

			MenuCampaignPlayers = new MenuItem();
			MenuCampaignPlayers.Text = "&Players";
			MenuCampaignPlayers.ShortcutText = "Ctrl+P";
			MenuCampaignPlayers.Id = "MenuCampaignPlayers";

			var menuCampaign = new MenuItem();
			menuCampaign.Text = "C&ampaign";
			menuCampaign.Items.Add(MenuCampaingNew);
			menuCampaign.Items.Add(MenuCampaignOpen);
			menuCampaign.Items.Add(campaignSeparator);
			menuCampaign.Items.Add(MenuCampaignPlayers);

			MenuMapNew = new MenuItem();
			MenuMapNew.Text = "&New";
			MenuMapNew.ShortcutText = "Ctrl+N";
			MenuMapNew.Id = "MenuMapNew";

			MenuMapOpen = new MenuItem();
			MenuMapOpen.Text = "&Open";
			MenuMapOpen.ShortcutText = "Ctrl+O";
			MenuMapOpen.Id = "MenuMapOpen";

			MenuConnectSync = new MenuItem();
			MenuConnectSync.Text = "S&ync";
			MenuConnectSync.ShortcutText = "Ctrl+Y";
			MenuConnectSync.Id = "MenuConnectSync";

			MenuConnectUpload = new MenuItem();
			MenuConnectUpload.Text = "&Upload";
			MenuConnectUpload.ShortcutText = "Ctrl+U";
			MenuConnectUpload.Id = "MenuConnectUpload";

			var menuMap = new MenuItem();
			menuMap.Text = "&Map";
			menuMap.ShortcutText = "Ctrl+M";
			menuMap.Items.Add(MenuMapNew);
			menuMap.Items.Add(MenuMapOpen);
			menuMap.Items.Add(MenuConnectSync);
			menuMap.Items.Add(MenuConnectUpload);

			MenuViewShowNotes = new MenuItem();
			MenuViewShowNotes.Text = "N&otes";
			MenuViewShowNotes.ShortcutText = "Ctrl+O";
			MenuViewShowNotes.Id = "MenuViewShowNotes";

			MenuViewShowCellNUmbers = new MenuItem();
			MenuViewShowCellNUmbers.Text = "S&how cell numbers";
			MenuViewShowCellNUmbers.ShortcutText = "Ctrl+H";
			MenuViewShowCellNUmbers.Id = "MenuViewShowCellNUmbers";

			MenuViewCenterOnSelection = new MenuItem();
			MenuViewCenterOnSelection.Text = "C&enter on selection";
			MenuViewCenterOnSelection.ShortcutText = "Ctrl+E";
			MenuViewCenterOnSelection.Id = "MenuViewCenterOnSelection";

			var menuView = new MenuItem();
			menuView.Text = "&View";
			menuView.Items.Add(MenuViewShowNotes);
			menuView.Items.Add(MenuViewShowCellNUmbers);
			menuView.Items.Add(MenuViewCenterOnSelection);

			MenuHelpAbout = new MenuItem();
			MenuHelpAbout.Text = "&About";
			MenuHelpAbout.Id = "MenuHelpAbout";

			var menuHelp = new MenuItem();
			menuHelp.Text = "&Help";
			menuHelp.Items.Add(MenuHelpAbout);

			// The order of these Add calls is the left-to-right order of the menu bar.
			_mainMenu = new HorizontalMenu();
			_mainMenu.Id = "_mainMenu";
			_mainMenu.Items.Add(MenuFile);
			_mainMenu.Items.Add(menuConnect);
			_mainMenu.Items.Add(menuCampaign);
			_mainMenu.Items.Add(menuMap);
			_mainMenu.Items.Add(menuView);
			_mainMenu.Items.Add(menuHelp);

			// Thickness is set up front but no border brush is set, so a button shows a border
			// only after a click assigns the red brush.
			BtnToolbarLine = new ImageTextButton();
			BtnToolbarLine.Text = "    C";
			BtnToolbarLine.Width = 40;
			BtnToolbarLine.Height = 40;
			BtnToolbarLine.BorderThickness = new Thickness(2);
			BtnToolbarLine.VerticalAlignment = VerticalAlignment.Center;
			BtnToolbarLine.Id = "BtnToolbarLine";

			BtnToolbarRoom = new ImageTextButton();
			BtnToolbarRoom.Text = "    R";
			BtnToolbarRoom.Width = 40;
			BtnToolbarRoom.Height = 40;
			BtnToolbarRoom.BorderThickness = new Thickness(2);
			BtnToolbarRoom.VerticalAlignment = VerticalAlignment.Center;
			BtnToolbarRoom.Id = "BtnToolbarRoom";

			BtnToolbarDelete = new ImageTextButton();
			BtnToolbarDelete.Text = "    D";
			BtnToolbarDelete.Width = 40;
			BtnToolbarDelete.Height = 40;
			BtnToolbarDelete.BorderThickness = new Thickness(2);
			BtnToolbarDelete.VerticalAlignment = VerticalAlignment.Center;
			BtnToolbarDelete.Id = "BtnToolbarDelete";

			// The toolbar is 51 pixels high with 12-pixel spacing, on a dark background, and holds
			// the three 40-pixel buttons.
			Toolbar = new HorizontalStackPanel();
			Toolbar.Spacing = 12;
			Toolbar.Proportions.Add(new Proportion
			{
				Type = ProportionType.Auto,
			});
			Toolbar.VerticalAlignment = VerticalAlignment.Center;
			Toolbar.Height = 51;
			Toolbar.Padding = new Thickness(4, 0, 0, 0);
			Toolbar.Background = new SolidBrush("#404040FF");
			Toolbar.Id = "Toolbar";
			Toolbar.Widgets.Add(BtnToolbarLine);
			Toolbar.Widgets.Add(BtnToolbarRoom);
			Toolbar.Widgets.Add(BtnToolbarDelete);

			GridWalls = new Grid();
			GridWalls.ColumnSpacing = 8;
			GridWalls.RowSpacing = 8;
			GridWalls.DefaultColumnProportion = new Proportion
			{
				Type = ProportionType.Pixels,
				Value = 40,
			};
			GridWalls.DefaultRowProportion = new Proportion
			{
				Type = ProportionType.Pixels,
				Value = 40,
			};
			GridWalls.Id = "GridWalls";

			var wallsScrollViewer = new ScrollViewer();
			wallsScrollViewer.Content = GridWalls;

			var wallsPanel = new VerticalStackPanel();
			wallsPanel.Proportions.Add(new Proportion
			{
				Type = ProportionType.Fill,
			});
			wallsPanel.Widgets.Add(wallsScrollViewer);

			GridOverlays = new Grid();
			GridOverlays.ColumnSpacing = 8;
			GridOverlays.RowSpacing = 8;
			GridOverlays.DefaultColumnProportion = new Proportion
			{
				Type = ProportionType.Pixels,
				Value = 40,
			};
			GridOverlays.DefaultRowProportion = new Proportion
			{
				Type = ProportionType.Pixels,
				Value = 40,
			};
			GridOverlays.Id = "GridOverlays";

			// Named scroll viewer around the overlays grid, with the search box placed below it in
			// the same panel.
			ScrOverlay = new ScrollViewer();
			ScrOverlay.Id = "ScrOverlay";
			ScrOverlay.Content = GridOverlays;

			TxtOverlaySearch = new TextBox();
			TxtOverlaySearch.Height = 25;
			TxtOverlaySearch.BorderThickness = new Thickness(1);
			TxtOverlaySearch.Border = new SolidBrush("#000000FF");
			TxtOverlaySearch.Id = "TxtOverlaySearch";

			var overlaysPanel = new VerticalStackPanel();
			overlaysPanel.Proportions.Add(new Proportion
			{
				Type = ProportionType.Fill,
			});
			overlaysPanel.Widgets.Add(ScrOverlay);
			overlaysPanel.Widgets.Add(TxtOverlaySearch);

			// The side pane is 200 pixels wide and split vertically, with the walls panel above
			// the overlays panel.
			var sidePane = new VerticalSplitPane();
			sidePane.Width = 200;
			sidePane.Background = new SolidBrush("#A1A1A1FF");
			sidePane.Widgets.Add(wallsPanel);
			sidePane.Widgets.Add(overlaysPanel);

			var lblConnectionCaption = new Label();
			lblConnectionCaption.Text = "Connection:";

			lblConnectionStatus = new Label();
			lblConnectionStatus.Text = "Disconnected";
			lblConnectionStatus.MinWidth = 50;
			lblConnectionStatus.Id = "lblConnectionStatus";

			var statusSeparator1 = new VerticalSeparator();

			var lblUsernameCaption = new Label();
			lblUsernameCaption.Text = "Initials:";

			lblUsername = new Label();
			lblUsername.Text = "n/a";
			lblUsername.MinWidth = 50;
			lblUsername.Id = "lblUsername";

			var statusSeparator2 = new VerticalSeparator();

			var lblCampaignCaption = new Label();
			lblCampaignCaption.Text = "Campaign:";

			lblCampaign = new Label();
			lblCampaign.Text = "n/a";
			lblCampaign.MinWidth = 50;
			lblCampaign.Id = "lblCampaign";

			var statusSeparator3 = new VerticalSeparator();

			var lblMapCaption = new Label();
			lblMapCaption.Text = "Map:";

			lblMap = new Label();
			lblMap.Text = "n/a";
			lblMap.MinWidth = 50;
			lblMap.Id = "lblMap";

			// Caption and value labels alternate, with a vertical separator between each pair, in
			// the order connection, initials, campaign, map.
			var statusBar = new HorizontalStackPanel();
			statusBar.Spacing = 10;
			statusBar.Proportions.Add(new Proportion
			{
				Type = ProportionType.Auto,
			});
			statusBar.Height = 25;
			statusBar.Background = new SolidBrush("#333333FF");
			statusBar.Widgets.Add(lblConnectionCaption);
			statusBar.Widgets.Add(lblConnectionStatus);
			statusBar.Widgets.Add(statusSeparator1);
			statusBar.Widgets.Add(lblUsernameCaption);
			statusBar.Widgets.Add(lblUsername);
			statusBar.Widgets.Add(statusSeparator2);
			statusBar.Widgets.Add(lblCampaignCaption);
			statusBar.Widgets.Add(lblCampaign);
			statusBar.Widgets.Add(statusSeparator3);
			statusBar.Widgets.Add(lblMapCaption);
			statusBar.Widgets.Add(lblMap);

			// These three proportions apply to the first three rows: the menu and toolbar size to
			// their content, and the side pane fills the remaining height.
			Proportions.Add(new Proportion
			{
				Type = ProportionType.Auto,
			});
			Proportions.Add(new Proportion
			{
				Type = ProportionType.Auto,
			});
			Proportions.Add(new Proportion
			{
				Type = ProportionType.Fill,
			});
			Widgets.Add(_mainMenu);
			Widgets.Add(Toolbar);
			Widgets.Add(sidePane);
			Widgets.Add(statusBar);
		}
	}
}
