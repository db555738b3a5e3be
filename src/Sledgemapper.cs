/*
 * Runs the map editor as a MonoGame game. Each Update turns mouse and keyboard input into hovered
 * and selected cells, panning, zooming and edits to the shared Session, and each Draw paints that
 * Session. Drawing follows a fixed order: lines and rooms go into an off-screen render target,
 * which is copied to the screen through an outline shader. Tiles, walls, overlays, notes, grid,
 * players and previews follow in one translated batch, then ping ripples, then the Myra desktop.
 * View state such as TileSize, ViewportCenter, InsertMode and the selections lives in the State
 * singleton, which both halves read. Position updates and pings go out through the
 * CommunicationManager, whose connection events drive the status label.
 */
using AsyncAwaitBestPractices;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra;
using Myra.Graphics2D;
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.TextureAtlases;
using Myra.Graphics2D.UI;
using Myra.Utility;
using MonoGame.Extended;
using Sledgemapper.Shared.Entities;
using Sledgemapper.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using Line = Sledgemapper.Shared.Entities.Line;
using Point = Microsoft.Xna.Framework.Point;
using Player = Sledgemapper.Shared.Entities.Player;
using Room = Sledgemapper.Shared.Entities.Room;

namespace Sledgemapper {

    public class Sledgemapper : Game {
        /// <summary>
        /// Built in the constructor over the same Session and messenger hub this class holds. Its
        /// Connection carries the UpdatePosition sends and its Ping method carries pings.
        /// </summary>
        private readonly CommunicationManager _communicationManager;
        private Desktop _desktop;
        private readonly GraphicsDeviceManager _graphics;
        private readonly TinyMessengerHub _messenger;
        private readonly Session _sessionData;
        private readonly State _state;
        private Effect _outlineShader;
        /// <summary>
        /// Holds the lines and rooms that DrawMap draws each frame. It matches the viewport size
        /// and is rebuilt by ResetRenderTarget whenever the window size changes.
        /// </summary>
        private RenderTarget2D _renderTarget;
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Both rectangles are 1x1 textures made in LoadContent and stretched to any destination
        /// rectangle: translucent red for previews, and white (tinted black for delete areas) for
        /// map shapes.
        /// </summary>
        private Texture2D _transparentRedRectangle;
        private Texture2D _whiteRectangle;

        private CachedContent _cachedContent;

        private Texture2D _comment;
        /// <summary>
        /// Keyed by asset names. The font lookups strip "font" from each key, parse the rest as a
        /// number and take the first entry whose number exceeds a size derived from TileSize.
        /// </summary>
        private Dictionary<string, SpriteFont> _fonts;
        /// <summary>
        /// Set once the pointer moves while the left button is held, so the next release ends a pan
        /// instead of moving the selected cell.
        /// </summary>
        private bool _isDragging;
        private Label _lblOverlayName;
        private MainWidget _mainWidget;
        /// <summary>
        /// The previous frame's mouse and keyboard states; comparing against them turns held states
        /// into press and release edges.
        /// </summary>
        private MouseState _oldMouseState;
        private KeyboardState _oldState;
        private SpriteSheet _rippleSpriteSheet;
        private SpriteSheet _spriteSheet;
        /// <summary>
        /// Wall textures keyed by asset name. They fill the wall tool grid, and DrawWalls looks
        /// them up by wall ID.
        /// </summary>
        private Dictionary<string, Texture2D> _wallsContent;

        /// <summary>
        /// Sets a fixed 30-updates-per-second step and builds the Session, messenger hub and
        /// CommunicationManager. It also subscribes to the connection's lifecycle events. The
        /// graphics device, content and UI come later, in LoadContent.
        /// </summary>
        public Sledgemapper() {
            _graphics = new GraphicsDeviceManager(this);
            _graphics.GraphicsProfile = GraphicsProfile.Reach;
            // No multisampling: Mesa's software OpenGL (as under Xvfb) offers no multisampled visual, and asking for one fails the start.
            _graphics.PreferMultiSampling = false;
            Content.RootDirectory = "Content";
            MyraEnvironment.Game = this;
            _sessionData = new Session();
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromSeconds(1d / 30);

            _messenger = new TinyMessengerHub();
            _communicationManager = new CommunicationManager(_sessionData, _messenger);
            _communicationManager.Connection.Reconnected += OnHubReconnected;
            _communicationManager.Connection.Reconnecting += OnHubReconnecting;
            _communicationManager.Connection.Closed += OnHubDisconnected;
            // State is a singleton, so the view state read and written here is the same instance
            // other code reaches through State.Instance.
            _state = State.Instance;
        }

        protected override void Draw(GameTime gameTime) {
            // Draw can run before LoadContent has made the sprite batch. Skipping the frame then
            // avoids touching the null batch and the not-yet-built render target.
            if (_spriteBatch is null) {
                return;
            }

            // One more tile than fits whole, so a partly visible cell at the right or bottom edge
            // is still covered; a 1000-pixel-wide viewport at TileSize 40 gives 26.
            int visibleTilesX = (GraphicsDevice.Viewport.Width / _state.TileSize) + 1;
            int visibleTilesY = (GraphicsDevice.Viewport.Height / _state.TileSize) + 1;

            // DrawMap fills the render target and rebinds the back buffer. ApplyShaderToMap must
            // come next, because it clears the back buffer to the background colour before copying
            // the target through the outline shader; anything drawn before it would be wiped.
            DrawMap();
            ApplyShaderToMap();

            // SpriteSortMode.Deferred keeps call order, so each layer below is drawn over the ones
            // before it.
            _spriteBatch.Begin(SpriteSortMode.Deferred,
                                null,
                                SamplerState.PointClamp,
                                null,
                                null,
                                null,
                                Matrix.CreateTranslation(_state.ViewportCenter)
                              );

            DrawTiles();
            DrawWalls();
            DrawOverlays();
            DrawNotes();
            DrawGrid(visibleTilesX, visibleTilesY);
            DrawPlayerOffline();
            DrawPlayers();
            DrawSelectedWall();
            DrawSelectedIntersection();
            DrawLinePreview();
            DrawRoomPreview();

            _spriteBatch.End();
            // Ripples get their own batch with non-premultiplied blending. They come after every
            // map layer and before the desktop, so Myra widgets stay on top.
            DrawRipple(gameTime);
            // An exception from the desktop render is caught and written to the console, so one
            // failed UI frame does not stop the game loop.
            try {
                _desktop?.Render();
            } catch {
                Console.WriteLine("Desktop render error");
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Makes the window resizable and rebuilds the map render target whenever the client size
        /// changes, so the target keeps matching the viewport.
        /// </summary>
        protected override void Initialize() {
            IsMouseVisible = true;
            Window.AllowUserResizing = true;
            Window.ClientSizeChanged += OnClientSizeChanged;
            base.Initialize();
        }

        /// <summary>
        /// Order matters here. The desktop and render target need the graphics device. The main
        /// widget must exist before the overlay grid is filled, because that overload resets its
        /// scroll viewer. CenterOnTile runs last, so the first view puts cell 0:0 in the middle of
        /// the map area.
        /// </summary>
        protected override void LoadContent() {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _cachedContent = CachedContent.Instance;
            _outlineShader = Content.Load<Effect>("shaders/OutlineShader");
            MyraEnvironment.Game = this;
            // Myra's Desktop needs the graphics device, which exists from LoadContent on.
            _desktop = new Desktop();
            ResetRenderTarget();
            _mainWidget = new MainWidget(_communicationManager, _messenger, Window);
            _communicationManager.CheckLogin();

            _wallsContent = Content.LoadContentFolder<Texture2D>("walls");

            _spriteSheet = new SpriteSheet();
            _spriteSheet.LoadContent(Content, "spriteIndex", "sprites");

            _rippleSpriteSheet = new SpriteSheet();
            _rippleSpriteSheet.LoadContent(Content, "handcursorsIndex", "handcursors");

            _lblOverlayName = new Label("") {
                Background = new SolidBrush(Color.SlateGray),
                Padding = new Thickness(4)
            };

            // The walls grid lists whole textures from a content folder, while the overlay grid
            // lists named regions of one sprite sheet texture; that is why AddItemToToolGrid has
            // two overloads.
            AddItemToToolGrid(_mainWidget.GridWalls, OnWallButtonClicked, _wallsContent);
            AddItemToToolGrid(_mainWidget.GridOverlays, OnOverlayButtonClicked, _spriteSheet);

            _fonts = Content.LoadContentFolder<SpriteFont>("fonts");
            // The eye and location textures go into the CachedContent singleton instead of fields
            // of this class.
            _cachedContent.Eye = Content.Load<Texture2D>("eye");
            _cachedContent.Location = Content.Load<Texture2D>("location");

            _comment = Content.Load<Texture2D>("comment");

            _mainWidget.BtnToolbarLine.Image = new TextureRegion(Content.Load<Texture2D>("icon_line"));
            _mainWidget.BtnToolbarRoom.Image = new TextureRegion(Content.Load<Texture2D>("icon_room"));
            _mainWidget.BtnToolbarDelete.Image = new TextureRegion(Content.Load<Texture2D>("icon_delete"));
            _mainWidget.TxtOverlaySearch.TextChangedByUser += OnTxtOverlaySearchChange;

            _desktop.Root = _mainWidget;
             
            // Alpha 80 of 255 gives the see-through red used for line and room previews.
            _transparentRedRectangle = new Texture2D(GraphicsDevice, 1, 1);
            _transparentRedRectangle.SetData(new[] { new Color(Color.Red, 80) });

            _whiteRectangle = new Texture2D(GraphicsDevice, 1, 1);
            _whiteRectangle.SetData(new[] { Color.White });

            CenterOnTile(0, 0);
        }

        /// <summary>
        /// Handles input once per fixed step. Mouse work runs only while the window is active and
        /// the pointer is over the viewport, not over a Myra widget, and no modal window is open.
        /// Delete, ping and arrow-key handling run on every step regardless.
        /// </summary>
        protected override void Update(GameTime gameTime) {
            KeyboardState keyboardState = Keyboard.GetState();
            if (IsActive) {
                MouseState mouseState = Mouse.GetState();
                if (GraphicsDevice.Viewport.Bounds.Contains(mouseState.Position) && !_desktop.IsMouseOverGUI && !_desktop.HasModalWidget) {
                    // Subtracting ViewportCenter turns the screen pointer into map pixels, the
                    // same space the translated draw batch uses.
                    Point mouse = new Point(mouseState.Position.X - (int)_state.ViewportCenter.X, mouseState.Position.Y - (int)_state.ViewportCenter.Y);
                    // While a context menu is open, the hovered cell stays frozen, so the menu's
                    // actions keep referring to the cell it was opened on.
                    if (_desktop.ContextMenu?.Visible != true) {
                        // Integer division truncates toward zero, so a negative pixel offset needs
                        // one subtracted to reach the tile to its left or above. For example, with
                        // TileSize 40, mouse.X of -10 gives 0, corrected to -1; mouse.X of -40
                        // gives -1, an exact edge, and stays.
                        _state.HoveredTile.X = mouse.X / _state.TileSize;
                        _state.HoveredTile.Y = mouse.Y / _state.TileSize;

                        if (mouse.X < 0 && mouse.X % _state.TileSize != 0) {
                            _state.HoveredTile.X--;
                        }
                        if (mouse.Y < 0 && mouse.Y % _state.TileSize != 0) {
                            _state.HoveredTile.Y--;
                        }
                    }

                    // Each insert mode refreshes its own selection from the map-pixel pointer on
                    // every frame. The Ctrl-click and Delete handling further down act on whatever
                    // selection this step produced.
                    if (_state.InsertMode == InsertMode.Wall) {
                        _state.SelectClosestWall(mouse);
                    }
                    if (_state.InsertMode == InsertMode.Overlay) {
                        _state.SelectOverlay(mouse);
                    }
                    if (_state.InsertMode == InsertMode.NewLine
                        || _state.InsertMode == InsertMode.NewRoom
                        || _state.InsertMode == InsertMode.NewDelete) {
                        _state.SelectClosestSnapPoint(mouse);
                    }

                    // Pan

                    if (!keyboardState.IsKeyDown(Keys.LeftControl) && mouseState.LeftButton == ButtonState.Pressed &&
                        mouseState.LeftButton == _oldMouseState.LeftButton && !_desktop.IsMouseOverGUI) {
                        // Panning needs the left button down in both this and the stored frame,
                        // with Ctrl up. The view shifts by the pointer's pixel change; for
                        // example, a pointer moving from x 300 to x 320 adds 20 to
                        // ViewportCenter.X.
                        _state.ViewportCenter = new Vector3(_state.ViewportCenter.X + mouseState.Position.X - _oldMouseState.Position.X,
                                                            _state.ViewportCenter.Y + mouseState.Position.Y - _oldMouseState.Position.Y, 0f);
                        // Only real movement marks a drag. A button held still and then released
                        // still counts as a click.
                        if (mouseState.Position != _oldMouseState.Position) {
                            _isDragging = true;
                        }
                    }

                    // A release edge either ends a drag or, for a click, makes the hovered cell
                    // the selected one. It then sends that cell with the map name and id; the
                    // send's task is discarded rather than awaited. This branch does not look at
                    // Ctrl, so a Ctrl-click also moves the selected cell.
                    if (mouseState.LeftButton == ButtonState.Released && mouseState.LeftButton != _oldMouseState.LeftButton) {
                        if (_isDragging) {
                            _isDragging = false;
                        } else {
                            // Move Player
                            _state.SelectedTile.X = _state.HoveredTile.X;
                            _state.SelectedTile.Y = _state.HoveredTile.Y;
                            _ = _communicationManager.Connection?.SendAsync("UpdatePosition", State.Instance.MapName, State.Instance.MapId, _state.SelectedTile);
                        }
                    }

                    // New note
                    if (mouseState.RightButton == ButtonState.Released && mouseState.RightButton != _oldMouseState.RightButton) {
                        // A right-button release opens a menu for the hovered cell. SelectedNote
                        // takes the cell first because Notes is keyed by SelectedNote.ToString().
                        // The menu offers New Note when no entry has that key, and View and Delete
                        // when one does.
                        _state.SelectedNote.X = _state.HoveredTile.X;
                        _state.SelectedNote.Y = _state.HoveredTile.Y;
                        var stackPanel = new VerticalStackPanel {
                            Padding = new Thickness(1),
                            Spacing = 2,
                            Background = new SolidBrush(Color.DarkGray)
                        };
                        TextButton btnNote;
                        // The ping location is copied now and captured by the click handler, so
                        // the ping goes to the cell the menu was opened on.
                        var locationTile = new Tile { X = _state.HoveredTile.X, Y = _state.HoveredTile.Y };
                        if (!_sessionData.Notes.ContainsKey(_state.SelectedNote.ToString())) {

                            btnNote = new TextButton {
                                Text = "New Note",
                                Width = 80,
                                Height = 20,
                                Padding = new Thickness(2),
                                HorizontalAlignment = HorizontalAlignment.Left
                            };
                            btnNote.Click += OnContextMenuNewNoteClick;
                            stackPanel.AddChild(btnNote);
                        } else {
                            _sessionData.Notes.TryGetValue(_state.SelectedNote.ToString(), out Note note);
                            // SelectedNote is replaced by a copy of the stored note, which the
                            // View and Delete handlers use later.
                            _state.SelectedNote = new Note(note);
                            btnNote = new TextButton {
                                Text = "View Note",
                                Width = 80,
                                Height = 20,
                                Padding = new Thickness(2),
                                HorizontalAlignment = HorizontalAlignment.Left
                            };
                            var deleteNoteButton = new TextButton {
                                Text = "Delete Note",
                                Width = 80,
                                Height = 20,
                                Padding = new Thickness(2),
                                HorizontalAlignment = HorizontalAlignment.Left
                            };
                            btnNote.Click += OnContextMenuViewNoteClick;
                            deleteNoteButton.Click += OnContextMenuDeleteNoteClick;
                            stackPanel.AddChild(btnNote);
                            stackPanel.AddChild(deleteNoteButton);
                        }

                        var btnPing = new TextButton {
                            Text = "Ping",
                            Width = 80,
                            Height = 20,
                            Padding = new Thickness(2),
                            HorizontalAlignment = HorizontalAlignment.Left
                        };
                        btnPing.Click += (object s, EventArgs e) => OnContextMenuPingClick(s, e, locationTile);
                        stackPanel.AddChild(btnPing);

                        _desktop.ShowContextMenu(stackPanel, mouseState.Position);
                    }

                    // Insert

                    if (keyboardState.IsKeyDown(Keys.LeftControl) && mouseState.LeftButton == ButtonState.Released &&
                        mouseState.LeftButton != _oldMouseState.LeftButton) {
                        // Ctrl with a left release inserts an item with the current id into the
                        // Session. In Tile mode it goes at the hovered cell, which is also sent as
                        // the new position. In Wall and Overlay modes it goes at the selection
                        // made earlier in this frame. Other modes are handled by the two-click
                        // blocks below.
                        switch (_state.InsertMode) {
                            case InsertMode.Tile:
                                _state.SelectedTile.X = _state.HoveredTile.X;
                                _state.SelectedTile.Y = _state.HoveredTile.Y;
                                _ = _communicationManager.Connection?.SendAsync("UpdatePosition", State.Instance.MapName, State.Instance.MapId, _state.SelectedTile);
                                _sessionData.NewTile(_state.SelectedTile, _state.CurrentTileId);

                                break;
                            case InsertMode.Wall:
                                _sessionData.NewWall(_state.SelectedWall, _state.CurrentWallId);

                                break;
                            case InsertMode.Overlay:
                                _sessionData.NewOverlay(_state.SelectedOverlay, _state.CurrentOverlayId);

                                break;
                            default:
                                break;
                        }
                    }
                    if (_state.InsertMode == InsertMode.NewLine && keyboardState.IsKeyDown(Keys.LeftControl)
                        && mouseState.LeftButton == ButtonState.Released &&
                        mouseState.LeftButton != _oldMouseState.LeftButton) {
                        // Lines, rooms and delete areas take two Ctrl-clicks and share LineStart.
                        // The first click stores a copy of the chosen snap point. The second
                        // builds the shape from copies of both points, clears LineStart for the
                        // next shape and resets LineWidth to 1. The copies keep the stored shape
                        // fixed when the selected snap point changes later.
                        if (_state.LineStart is null) {
                            _state.LineStart = new SnapPoint { X = _state.SelectedSnapPoint.X, Y = _state.SelectedSnapPoint.Y, Index = _state.SelectedSnapPoint.Index };
                        } else {
                            Line line = new Line() {
                                Start = new SnapPoint { X = _state.LineStart.X, Y = _state.LineStart.Y, Index = _state.LineStart.Index },
                                End = new SnapPoint { X = _state.SelectedSnapPoint.X, Y = _state.SelectedSnapPoint.Y, Index = _state.SelectedSnapPoint.Index },
                                Width = _state.LineWidth
                            };
                            _state.LineStart = null;
                            _state.LineWidth = 1f;
                            _sessionData.NewLine(line);
                        }
                    }
                    if (_state.InsertMode == InsertMode.NewRoom && keyboardState.IsKeyDown(Keys.LeftControl)
                        && mouseState.LeftButton == ButtonState.Released &&
                        mouseState.LeftButton != _oldMouseState.LeftButton) {
                        if (_state.LineStart is null) {
                            _state.LineStart = new SnapPoint { X = _state.SelectedSnapPoint.X, Y = _state.SelectedSnapPoint.Y, Index = _state.SelectedSnapPoint.Index };
                        } else {
                            Room room = new Room() {
                                Start = new SnapPoint { X = _state.LineStart.X, Y = _state.LineStart.Y, Index = _state.LineStart.Index },
                                End = new SnapPoint { X = _state.SelectedSnapPoint.X, Y = _state.SelectedSnapPoint.Y, Index = _state.SelectedSnapPoint.Index }
                            };
                            _state.LineStart = null;
                            _state.LineWidth = 1f;
                            _sessionData.NewRoom(room);
                        }
                    }
                    if (_state.InsertMode == InsertMode.NewDelete && keyboardState.IsKeyDown(Keys.LeftControl)
                        && mouseState.LeftButton == ButtonState.Released &&
                        mouseState.LeftButton != _oldMouseState.LeftButton) {
                        if (_state.LineStart is null) {
                            _state.LineStart = new SnapPoint { X = _state.SelectedSnapPoint.X, Y = _state.SelectedSnapPoint.Y, Index = _state.SelectedSnapPoint.Index };
                        } else {
                            // A delete area is a Room with Delete set; DrawMap draws it with
                            // DrawDelete instead of DrawRoom.
                            Room room = new Room() {
                                Start = new SnapPoint { X = _state.LineStart.X, Y = _state.LineStart.Y, Index = _state.LineStart.Index },
                                End = new SnapPoint { X = _state.SelectedSnapPoint.X, Y = _state.SelectedSnapPoint.Y, Index = _state.SelectedSnapPoint.Index },
                                Delete = true
                            };
                            _state.LineStart = null;
                            _state.LineWidth = 1f;
                            _sessionData.NewRoom(room);
                        }
                    }
                    // While a line is being drawn, each frame with a wheel change moves its width
                    // by 0.01 of a tile. Holding Ctrl at the same time also zooms, since the zoom
                    // check below ignores the mode.
                    if (_state.InsertMode == InsertMode.NewLine && _state.LineStart is not null) {
                        if (mouseState.ScrollWheelValue > _oldMouseState.ScrollWheelValue) {
                            _state.LineWidth += 0.01f;
                        } else if (mouseState.ScrollWheelValue < _oldMouseState.ScrollWheelValue) {
                            _state.LineWidth -= 0.01f;
                        }
                    }

                    // Zoom
                    if (keyboardState.IsKeyDown(Keys.LeftControl) &&
                        mouseState.ScrollWheelValue != _oldMouseState.ScrollWheelValue) {

                        // Zoom keeps the cell at the map area's centre in place. It finds that
                        // cell at the old TileSize, steps TileSize by 10 within 10 to 500, then
                        // recentres on the cell. Example: a 1000x600 window, TileSize 40 and
                        // ViewportCenter 0,0 give centre 580,280 and cell 14,7. Zooming in to 50
                        // makes CenterOnTile set ViewportCenter to -125,-75, so cell 14 again
                        // starts at 14*50-125=575.
                        const int max = 500;
                        Point center = new Point((Window.ClientBounds.Width + 200) / 2 - _state.TileSize / 2,
                                                 Window.ClientBounds.Height / 2 - _state.TileSize / 2);

                        int cellX = (center.X - (int)_state.ViewportCenter.X) / _state.TileSize;
                        int cellY = (center.Y - (int)_state.ViewportCenter.Y) / _state.TileSize;

                        if (mouseState.ScrollWheelValue > _oldMouseState.ScrollWheelValue) {
                            _state.TileSize = Math.Min(max, _state.TileSize + 10);
                        } else if (mouseState.ScrollWheelValue < _oldMouseState.ScrollWheelValue) {
                            _state.TileSize = Math.Max(10, _state.TileSize - 10);
                        }

                        CenterOnTile(cellX, cellY);
                    }
                    // The mouse state is stored only on frames that reach this point. After the
                    // pointer has been over a widget, the next map frame compares against the last
                    // frame spent over the map.
                    _oldMouseState = mouseState;
                }
            }

            // Delete
            if (keyboardState.IsKeyDown(Keys.Delete)) {
                // The Delete key acts on every frame it is held, not only when first pressed. In
                // Tile mode and the three shape modes it removes the tile under the pointer; in
                // Wall and Overlay modes it removes the current selection.
                switch (_state.InsertMode) {
                    case InsertMode.Tile:
                    case InsertMode.NewLine:
                    case InsertMode.NewRoom:
                    case InsertMode.NewDelete:
                        _state.SelectedTile.X = _state.HoveredTile.X;
                        _state.SelectedTile.Y = _state.HoveredTile.Y;
                        _sessionData.DeleteTile(_state.SelectedTile);
                        break;

                    case InsertMode.Wall:
                        _sessionData.DeleteWall(_state.SelectedWall);

                        break;
                    case InsertMode.Overlay:
                        _sessionData.DeleteOverlay(_state.SelectedOverlay);
                        break;
                    default:
                        break;
                }
            }

            // P pings the hovered cell when the key is released. SafeFireAndForget runs the task
            // without awaiting it.
            if (_oldState.IsKeyDown(Keys.P) && keyboardState.IsKeyUp(Keys.P)) {
                _communicationManager.Ping(_state.HoveredTile).SafeFireAndForget();
            }

            // Each arrow key moves the selected cell by one on the frame the key goes down, then
            // sends the new position. Keys without a case simply continue to the next pressed key.
            foreach (Keys key in keyboardState.GetPressedKeys()) {
                switch (key) {
                    case Keys.Left:
                        if (_oldState.IsKeyUp(Keys.Left) && keyboardState.IsKeyDown(Keys.Left)) {
                            _state.SelectedTile.X--;
                            _ = _communicationManager.Connection?.SendAsync("UpdatePosition", State.Instance.MapName, State.Instance.MapId, _state.SelectedTile);
                        }
                        break;

                    case Keys.Right:
                        if (_oldState.IsKeyUp(Keys.Right) && keyboardState.IsKeyDown(Keys.Right)) {
                            _state.SelectedTile.X++;
                            _ = _communicationManager.Connection?.SendAsync("UpdatePosition", State.Instance.MapName, State.Instance.MapId, _state.SelectedTile);
                        }
                        break;

                    case Keys.Up:
                        if (_oldState.IsKeyUp(Keys.Up) && keyboardState.IsKeyDown(Keys.Up)) {
                            _state.SelectedTile.Y--;
                            _ = _communicationManager.Connection?.SendAsync("UpdatePosition", State.Instance.MapName, State.Instance.MapId, _state.SelectedTile);
                        }
                        break;

                    case Keys.Down:
                        if (_oldState.IsKeyUp(Keys.Down) && keyboardState.IsKeyDown(Keys.Down)) {
                            _state.SelectedTile.Y++;
                            _ = _communicationManager.Connection?.SendAsync("UpdatePosition", State.Instance.MapName, State.Instance.MapId, _state.SelectedTile);
                        }
                        break;
                    default:
                        continue;
                }
            }
            // Stored after every check, so the next step's edge tests see this step's keys.
            _oldState = keyboardState;
            base.Update(gameTime);
        }

        /// <summary>
        /// Adds one 40x40 image button per texture, filling four columns before starting a new row.
        /// For example, six textures fill row 0 columns 0 to 3 and row 1 columns 0 and 1. Each
        /// button's Id is the asset name, which the click handler stores as the current id. The
        /// grid is not cleared first.
        /// </summary>
        private void AddItemToToolGrid(Grid grid, EventHandler eventAction, Dictionary<string, Texture2D> tilesFolderContent) {
            var y = 0;
            var x = 0;
            foreach (KeyValuePair<string, Texture2D> kvp in tilesFolderContent) {
                var imgButton = new ImageButton {
                    Image = new TextureRegion(kvp.Value),
                    GridColumn = x,
                    GridRow = y,
                    Id = kvp.Key,
                    Width = 40,
                    Height = 40
                };
                imgButton.Click += eventAction;
                grid.Widgets.Add(imgButton);

                x++;
                if (x == 4) {
                    x = 0;
                    y++;
                }
            }
        }

        /// <summary>
        /// Rebuilds the overlay grid from the sprite sheet's named regions. It keeps names that
        /// contain searchFilter regardless of case; an empty or whitespace filter keeps every name.
        /// The grid is cleared and its scroll reset first, because every search edit calls this
        /// again. Hover handlers show each region's name beside the pointer.
        /// </summary>
        private void AddItemToToolGrid(Grid grid, EventHandler eventAction, SpriteSheet spriteSheet, string searchFilter = "") {
            var y = 0;
            var x = 0;
            grid.Widgets.Clear();
            _mainWidget.ScrOverlay.ResetScroll();
            var filteredResults = spriteSheet.index.Where(t => string.IsNullOrWhiteSpace(searchFilter) || t.Key.ToLower().Contains(searchFilter.ToLower()));

            foreach (KeyValuePair<string, Rectangle> kvp in filteredResults) {
                var imgButton = new ImageButton {
                    Image = new TextureRegion(spriteSheet.Texture, kvp.Value),
                    GridColumn = x,
                    GridRow = y,
                    Id = kvp.Key,
                    Width = 40,
                    Height = 40
                };
                imgButton.Click += eventAction;
                imgButton.MouseMoved += OnTileButtonTouchEntered;
                imgButton.MouseLeft += OnTileButtonTouchLeft;
                grid.Widgets.Add(imgButton);

                x++;
                if (x == 4) {
                    x = 0;
                    y++;
                }
            }
        }

        /// <summary>
        /// Copies the render target to the back buffer through the outline shader. BorderSize is a
        /// tenth of TileSize, truncated, so TileSize 40 gives 4. The colour parameters are the
        /// overlay tint scaled to the range 0 to 1. The target is drawn at 0,0 with no translation,
        /// because DrawMap already applied ViewportCenter when filling it.
        /// </summary>
        private void ApplyShaderToMap() {
            var imageSize = new Vector2(_renderTarget.Width, _renderTarget.Height);
            _outlineShader.Parameters["ImageSize"].SetValue(imageSize);
            _outlineShader.Parameters["BorderSize"].SetValue((int)((_state.TileSize / 100f) * 10));
            _outlineShader.Parameters["R"].SetValue(Settings.Instance.OverlayTintColor.R / 255f);
            _outlineShader.Parameters["G"].SetValue(Settings.Instance.OverlayTintColor.G / 255f);
            _outlineShader.Parameters["B"].SetValue(Settings.Instance.OverlayTintColor.B / 255f);

            GraphicsDevice.Clear(Settings.Instance.BackgroundColor);
            _spriteBatch.Begin(SpriteSortMode.Immediate,
                               null,
                               null,
                               null,
                               null,
                               _outlineShader
                              );
            _spriteBatch.Draw(_renderTarget, new Vector2(0, 0), null, Color.White);
            _spriteBatch.End();
        }

        /// <summary>
        /// Moves ViewportCenter so cell x,y is centred in the area right of the 200-pixel offset
        /// that GetPointerVector calls sideBar. The wanted top-left is that area's centre less half
        /// a tile, and the view shifts by the gap between the wanted and the current position.
        /// Example: a 1000-pixel-wide window at TileSize 40 wants cell 0 at 600-20=580, so
        /// ViewportCenter.X becomes 580. Z is kept.
        /// </summary>
        private void CenterOnTile(int x, int y) {
            Point center = new Point((Window.ClientBounds.Width + 200) / 2 - _state.TileSize / 2,
                                     Window.ClientBounds.Height / 2 - _state.TileSize / 2);

            float deltaX = center.X - x * _state.TileSize - _state.ViewportCenter.X;
            float deltaY = center.Y - y * _state.TileSize - _state.ViewportCenter.Y;
            _state.ViewportCenter = new Vector3(_state.ViewportCenter.X + deltaX, _state.ViewportCenter.Y + deltaY, _state.ViewportCenter.Z);
        }

        /// <summary>
        /// Draws a delete area as a black rectangle into the map render target. DrawMap draws in
        /// timestamp order, so the black covers white rooms and lines drawn earlier in the same
        /// target. Snap points become pixels by cell times TileSize: Index 2 adds half a tile in x,
        /// 3 in y, 4 in both, and 1 or any other value adds nothing. For example, cell 3,2 with
        /// Index 4 at TileSize 40 is 140,100.
        /// </summary>
        private void DrawDelete(Room room) {
            var start_x = room.Start.X * _state.TileSize;
            var start_y = room.Start.Y * _state.TileSize;
            var end_x = room.End.X * _state.TileSize;
            var end_y = room.End.Y * _state.TileSize;
            // If both ends share an x or a y, the area would have no width or height. Each end is
            // pushed out by TileSize / TileDeleteDivider so it becomes a strip, and this happens
            // before the snap offsets are added.
            var offset = _state.TileSize / Settings.Instance.TileDeleteDivider;
            if (start_x == end_x) {
                end_x += offset;
                start_x -= offset;
            }
            if (start_y == end_y) {
                end_y += offset;
                start_y -= offset;

            }
            switch (room.Start.Index) {
                case 2:
                    start_x += _state.TileSize / 2;
                    break;
                case 3:
                    start_y += _state.TileSize / 2;
                    break;
                case 4:
                    start_x += _state.TileSize / 2;
                    start_y += _state.TileSize / 2;
                    break;
                case 1:
                default:
                    break;
            }

            switch (room.End.Index) {
                case 2:
                    end_x += _state.TileSize / 2;
                    break;
                case 3:
                    end_y += _state.TileSize / 2;
                    break;
                case 4:
                    end_x += _state.TileSize / 2;
                    end_y += _state.TileSize / 2;
                    break;
                case 1:
                default:
                    break;
            }
            // Nothing is drawn when the ends still share an x or a y. When exactly one axis runs
            // backwards, the rectangle starts at the smaller coordinate on that axis so its size
            // is positive; start 0,100 and end 80,20 give a rectangle at 0,20 of 80 by 80.
            if (start_x != end_x && start_y != end_y) {
                Rectangle hitBox = default;
                if (start_x < end_x && start_y < end_y)
                {
                    hitBox = new Rectangle(start_x, start_y, end_x - start_x, end_y - start_y);
                } else if (start_x > end_x && start_y > end_y)
                  {
                    hitBox = new Rectangle(start_x, start_y, end_x - start_x, end_y - start_y);
                } else {
                    if (end_y < start_y) {
                        hitBox = new Rectangle(start_x, end_y, end_x - start_x, start_y - end_y);
                    }

                    if (end_x < start_x) {
                        hitBox = new Rectangle(end_x, start_y, start_x - end_x, end_y - start_y);
                    }
                }

                _spriteBatch.Draw(_whiteRectangle, hitBox, null, Color.Black, 0f, Vector2.Zero, SpriteEffects.None, 1f);
            }
        }

        /// <summary>
        /// Draws grid lines in map pixels, since the batch adds ViewportCenter. Each line position
        /// is shifted by -ViewportCenter to cover the visible area, then cut to a multiple of
        /// TileSize by removing the remainder, which moves it toward zero. Example: TileSize 40 and
        /// ViewportCenter.X 130 give x1 = -130 with remainder -10, so -120, which lands at screen x
        /// 10. The loops run a few lines past the visible count so edge cells are ruled too.
        /// </summary>
        private void DrawGrid(int visibleTilesX, int visibleTilesY) {
            for (var x = -1; x < visibleTilesX + 3; x++) {
                var x1 = (x * _state.TileSize) - _state.ViewportCenter.X;
                var y1 = 0 - _state.ViewportCenter.Y;

                x1 -= x1 % _state.TileSize;
                y1 -= y1 % _state.TileSize;

                var x2 = (x * _state.TileSize) - _state.ViewportCenter.X;
                var y2 = GraphicsDevice.Viewport.Height - _state.ViewportCenter.Y;

                x2 -= x2 % _state.TileSize;
                y2 -= y2 % _state.TileSize;

                ShapeExtensions.DrawLine(_spriteBatch, x1, y1, x2, y2 + _state.TileSize, Settings.Instance.GridColor, 1f);
            }

            for (var y = -1; y < visibleTilesY + 2; y++) {
                var x1 = 0 - _state.ViewportCenter.X;
                var y1 = (y * _state.TileSize) - _state.ViewportCenter.Y;

                x1 -= x1 % _state.TileSize;
                y1 -= y1 % _state.TileSize;

                var x2 = GraphicsDevice.Viewport.Width - _state.ViewportCenter.X;
                var y2 = (y * _state.TileSize) - _state.ViewportCenter.Y;

                x2 -= x2 % _state.TileSize;
                y2 -= y2 % _state.TileSize;

                ShapeExtensions.DrawLine(_spriteBatch, x1, y1, x2 + _state.TileSize, y2, Settings.Instance.GridColor, 1f);
            }

            // Cell labels appear only when enabled and tiles are at least 30 pixels. The font is
            // the first whose number exceeds TileSize/8, or the last one when none does.
            if (_state.ShowCellNumbers && _state.TileSize >= 30) {
                SpriteFont font = _fonts.FirstOrDefault(m => int.Parse(m.Key.Replace("font", "")) > _state.TileSize / 8).Value;
                if (font is null) {
                    font = _fonts.Last().Value;
                }

                const float textScale = 1.0f;

                for (var x = -1; x < visibleTilesX + 2; x++) {
                    for (var y = -1; y < visibleTilesY + 2; y++) {
                        // current is a cell corner shifted by -ViewportCenter, and dividing by
                        // TileSize truncates it to a cell index, so the labels follow the visible
                        // cells as the view pans. Each label is drawn as X:Y, 2 pixels inside its
                        // cell's top-left corner.
                        Point current = new Point(x * _state.TileSize - (int)_state.ViewportCenter.X, y * _state.TileSize - (int)_state.ViewportCenter.Y);
                        var adjustedX = current.X / _state.TileSize;
                        var adjustedY = current.Y / _state.TileSize;

                        _spriteBatch.DrawString(font, $"{adjustedX}:{adjustedY}",
                           new Vector2((adjustedX * _state.TileSize) + 2, (adjustedY * _state.TileSize) + 2),
                              Color.Black, 0f, Vector2.Zero, textScale,
                              SpriteEffects.None, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line as the white 1x1 texture, stretched to the segment's length and
        /// TileSize*Width thick, rotated about its start. The angle points from start to end with y
        /// going down; start 0,0 and end 0,80 give length 80 and angle pi/2, a band running down.
        /// The origin is the texture's corner, so the thickness lies on one side of the segment. A
        /// zero-length line draws nothing.
        /// </summary>
        private void DrawLine(Line line) {
            var start_x = line.Start.X * _state.TileSize;
            var start_y = line.Start.Y * _state.TileSize;
            var end_x = line.End.X * _state.TileSize;
            var end_y = line.End.Y * _state.TileSize;
            switch (line.Start.Index) {
                case 2:
                    start_x += _state.TileSize / 2;
                    break;
                case 3:
                    start_y += _state.TileSize / 2;
                    break;
                case 4:
                    start_x += _state.TileSize / 2;
                    start_y += _state.TileSize / 2;
                    break;
                case 1:
                default:
                    break;
            }

            switch (line.End.Index) {
                case 2:
                    end_x += _state.TileSize / 2;
                    break;
                case 3:
                    end_y += _state.TileSize / 2;
                    break;
                case 4:
                    end_x += _state.TileSize / 2;
                    end_y += _state.TileSize / 2;
                    break;
                case 1:
                default:
                    break;
            }
            var length = (int)Math.Sqrt(Math.Pow(start_x - end_x, 2) + Math.Pow(start_y - end_y, 2));
            var thickness = (int)(_state.TileSize * line.Width);
            if (length > 0) {
                var angle = (float)-Math.Atan2(start_y - end_y, end_x - start_x);
                _spriteBatch.Draw(_whiteRectangle, new Rectangle(start_x, start_y, length, thickness), null, Color.White, angle, new Vector2(0f, 0f), SpriteEffects.None, 1f);
            }
        }

        /// <summary>
        /// Marks the snap point under the pointer with a red circle of radius TileSize/5. Once a
        /// start point exists, it also previews the line in translucent red at the wheel-set width.
        /// Snap offsets follow the same Index rule as DrawLine.
        /// </summary>
        private void DrawLinePreview() {
            if (_state.InsertMode == InsertMode.NewLine && _state.SelectedSnapPoint is not null) {
                Vector2 circlePos = new Vector2(_state.SelectedSnapPoint.X * _state.TileSize, _state.SelectedSnapPoint.Y * _state.TileSize);
                switch (_state.SelectedSnapPoint.Index) {
                    case 2:
                        circlePos.X += _state.TileSize / 2;
                        break;
                    case 3:
                        circlePos.Y += _state.TileSize / 2;
                        break;
                    case 4:
                        circlePos.Y += _state.TileSize / 2;
                        circlePos.X += _state.TileSize / 2;
                        break;
                    case 1:
                    default:
                        break;
                }
                ShapeExtensions.DrawCircle(_spriteBatch, circlePos, _state.TileSize / 5f, 100, Color.Red, 2f);

                if (_state.LineStart is not null) {

                    var startX = _state.LineStart.X * _state.TileSize;
                    var startY = _state.LineStart.Y * _state.TileSize;
                    var endX = _state.SelectedSnapPoint.X * _state.TileSize;
                    var endY = _state.SelectedSnapPoint.Y * _state.TileSize;
                    switch (_state.LineStart.Index) {
                        case 2:
                            startX += _state.TileSize / 2;
                            break;
                        case 3:
                            startY += _state.TileSize / 2;
                            break;
                        case 4:
                            startX += _state.TileSize / 2;
                            startY += _state.TileSize / 2;
                            break;
                        case 1:
                        default:
                            break;
                    }

                    switch (_state.SelectedSnapPoint.Index) {
                        case 2:
                            endX += _state.TileSize / 2;
                            break;
                        case 3:
                            endY += _state.TileSize / 2;
                            break;
                        case 4:
                            endX += _state.TileSize / 2;
                            endY += _state.TileSize / 2;
                            break;
                        case 1:
                        default:
                            break;
                    }
                    var length = Math.Sqrt(Math.Pow(startX - endX, 2) + Math.Pow(startY - endY, 2));
                    var rotation = -(float)Math.Atan2(startY - endY, endX - startX);
                    if (length > 0) {
                        _spriteBatch.Draw(_transparentRedRectangle, new Rectangle(startX, startY, (int)length, (int)(_state.TileSize * _state.LineWidth)), null, Color.White, rotation, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Renders every line and room into the render target, cleared to transparent, in Timestamp
        /// order so later shapes cover earlier ones. Union merges both value collections as
        /// BaseMapEntity and drops entries that compare equal. Entities that IsMapElementOffscreen
        /// reports, including anything neither a Line nor a Room, are skipped. Setting the target
        /// back to null returns drawing to the back buffer for the rest of Draw.
        /// </summary>
        private void DrawMap() {
            GraphicsDevice.SetRenderTarget(_renderTarget);
            GraphicsDevice.Clear(Color.Transparent);
            _spriteBatch.Begin(SpriteSortMode.Deferred,
                               null,
                               SamplerState.PointClamp,
                               null,
                               null,
                               null,
                               Matrix.CreateTranslation(_state.ViewportCenter)
                              );

            BaseMapEntity[]? sorted = _sessionData.Lines.Values.Union<BaseMapEntity>(_sessionData.Rooms.Values).OrderBy(t => t.Timestamp).ToArray();

            for (var i = 0; i < sorted.Count(); i++) {
                BaseMapEntity? item = sorted.ElementAt(i);
                if (!IsMapElementOffscreen(item)) {

                    if (item is Line line) {
                        DrawLine(line);
                    } else if (item is Room room) {
                        if (room.Delete) {
                            DrawDelete(room);
                        } else {
                            DrawRoom(room);
                        }
                    }
                }
            }

            _spriteBatch.End();

            GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Draws a note icon in the upper right of each note's cell: first a 20% black shadow
        /// shifted by TileSize/25, then the icon in the note colour. At TileSize 50 the icon starts
        /// 25 pixels right of and 6 below the cell corner and measures 20 by 17, since 20/1.136
        /// truncates to 17. Below TileSize 30, notes are not drawn.
        /// </summary>
        private void DrawNotes() {
            if (_state.TileSize < 30) {
                return;
            }

            for (var index = 0; index < _sessionData.Notes.Values.Count; index++) {
                Note? note = _sessionData.Notes.Values.ElementAt(index);
                _spriteBatch.Draw(_comment, new Rectangle(note.X * _state.TileSize + _state.TileSize - (_state.TileSize / 2) + (_state.TileSize / 25),
                                                           note.Y * _state.TileSize + (_state.TileSize / 8) + (_state.TileSize / 25),
                                                          (int)(_state.TileSize / 2.5),
                                                          (int)((_state.TileSize / 2.5) / 1.136)), Color.Black * 0.2f);
                _spriteBatch.Draw(_comment, new Rectangle(note.X * _state.TileSize + _state.TileSize - (_state.TileSize / 2),
                                                   note.Y * _state.TileSize + (_state.TileSize / 8),
                                                  (int)(_state.TileSize / 2.5),
                                                  (int)((_state.TileSize / 2.5) / 1.136)), Settings.Instance.NoteColor);
            }
        }

        /// <summary>
        /// Draws each overlay's sprite-sheet region scaled so its width is TileSize minus 10
        /// pixels. It is rotated 90 degrees per Rotation step about the region's centre. A 20%
        /// black copy offset by TileSize/25 goes first as a shadow, then the tinted sprite.
        /// </summary>
        private void DrawOverlays() {
            for (var index = 0; index < _sessionData.Overlays.Values.Count; index++) {
                Overlay? overlay = _sessionData.Overlays.Values.ElementAt(index);
                Rectangle? overlaySource = _spriteSheet.SourceRectangle(overlay.ID);
                float x, y;
                // Intersection overlays sit on a grid corner and cell overlays on the cell centre.
                // The shadow and the sprite below are drawn once for both kinds.
                if (overlay.Intersection) {
                     x = overlay.X * _state.TileSize;
                     y = overlay.Y * _state.TileSize;
                } else {
                     x = (overlay.X * _state.TileSize) + (_state.TileSize / 2f);
                     y = (overlay.Y * _state.TileSize) + (_state.TileSize / 2f);
                }

                    _spriteBatch.Draw(_spriteSheet.Texture, new Vector2(x + (_state.TileSize / 25), y + (_state.TileSize / 25)), overlaySource,
                                       Color.Black * 0.2f, MathHelper.ToRadians(90 * overlay.Rotation),
                                       new Vector2(overlaySource.Value.Width / 2, overlaySource.Value.Height / 2), ((_state.TileSize - 10f) / overlaySource.Value.Width), SpriteEffects.None, 0f);
                    _spriteBatch.Draw(_spriteSheet.Texture, new Vector2(x, y), overlaySource,
                                       Settings.Instance.OverlayTintColor, MathHelper.ToRadians(90 * overlay.Rotation),
                                       new Vector2(overlaySource.Value.Width / 2, overlaySource.Value.Height / 2), (_state.TileSize - 10f) / overlaySource.Value.Width, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// For a ping outside the map area, draws GetPointerVector's edge pointer in the player's
        /// colour. Three copies then grow about the triangle's centroid by 1 + 2*progress and fade
        /// as they grow. The copies sit a third of the 2000 ms cycle apart; at 1000 ms their raw
        /// phases are 0.5, about 0.83 and about 0.17 before CircularIn easing. The centroid uses
        /// the first three points, since the fourth repeats the first.
        /// </summary>
        private void DrawPingPointer(Ping ping, GameTime gameTime) {
            const int frequency = 2000;
            const int amount = 3;

            if (GetPointerVector(new Point(ping.X, ping.Y), out Vector2[] pointerPoints)) {
                ShapeExtensions.DrawPolygon(_spriteBatch, Vector2.Zero, pointerPoints, ping.Player.Color.ToColor(), 4f);
                for (var iter = 0; iter < amount; iter++) {
                    var progress = Easings.Interpolate((((float)gameTime.TotalGameTime.TotalMilliseconds) + (iter * (float)frequency / amount)) % frequency / frequency, Easings.Functions.CircularIn);

                    var points = new Vector2[pointerPoints.Length];
                    var centerPoint = new Vector2((pointerPoints[0].X + pointerPoints[1].X + pointerPoints[2].X) / 3, (pointerPoints[0].Y + pointerPoints[1].Y + pointerPoints[2].Y) / 3);
                    for (var i = 0; i < points.Length; i++) {
                        var newX = ((pointerPoints[i].X - centerPoint.X) * (1 + (2 * progress))) + centerPoint.X;
                        var newY = ((pointerPoints[i].Y - centerPoint.Y) * (1 + (2 * progress))) + centerPoint.Y;
                        points[i] = new Vector2(newX, newY);
                    }

                    ShapeExtensions.DrawPolygon(_spriteBatch, Vector2.Zero, points, new Color(ping.Player.Color.ToColor(), 1f - progress), 2f + (2 * (1f - progress)));
                }
            }
        }

        /// <summary>
        /// With no session name, the local selected cell is the only player marker. It shows as a
        /// red square just outside the cell when the cell is inside the map area, or as a red edge
        /// pointer otherwise.
        /// </summary>
        private void DrawPlayerOffline() {
            if (string.IsNullOrWhiteSpace(_sessionData.SessionName)) {
                if (IsOffscreen(_state.SelectedTile)) {
                    if (GetPointerVector(new Point(_state.SelectedTile.X, _state.SelectedTile.Y), out Vector2[] pointerPoints)) {
                        ShapeExtensions.DrawPolygon(_spriteBatch, Vector2.Zero, pointerPoints, Color.Red, 2f);
                    }
                } else {
                    ShapeExtensions.DrawRectangle(_spriteBatch, new Rectangle(_state.SelectedTile.X * _state.TileSize - 2, _state.SelectedTile.Y * _state.TileSize - 2, _state.TileSize + 3, _state.TileSize + 3), Color.Red, 2f);
                }
            }
        }

        private void DrawPlayerPointer(Player player) {
            if (GetPointerVector(new Point(player.Position.X, player.Position.Y), out Vector2[] pointerPoints)) {
                ShapeExtensions.DrawPolygon(_spriteBatch, Vector2.Zero, pointerPoints, player.Color.ToColor(), 2f);
            }
        }

        /// <summary>
        /// Groups on-screen players by position and splits each shared cell. One player takes the
        /// whole cell and two take left and right halves. Three or more take quadrants in reading
        /// order, with the fourth and any later ones all using the bottom-right quadrant. Initials
        /// are scaled so their larger measured side fits the box less 2 pixels. Players outside the
        /// map area get an edge pointer instead.
        /// </summary>
        private void DrawPlayers() {
            SpriteFont font = _fonts.FirstOrDefault(m => int.Parse(m.Key.Replace("font", "")) > _state.TileSize).Value;
            if (font is null) {
                font = _fonts.Last().Value;
            }

            var fontScale = _state.TileSize / (font.LineSpacing * 3f);

            foreach (Tile? cell in _sessionData.Players.Select(m => m.Position).Distinct().ToList().Where(c => !IsOffscreen(c))) {
                List<Player> players = _sessionData.Players.Where(m => m.Position == cell).ToList();
                var iter = 0;

                foreach (Player? player in players) {
                    var col = player.Color.ToColor();
                    Rectangle destination = default;
                    Vector2 position = default;
                    Vector2 fontMeasure = font.MeasureString(player.Initials);
                    var max = Math.Max(fontMeasure.X, fontMeasure.Y);

                    if (players.Count == 1) {
                        // At TileSize 40, initials measuring 20 pixels on their larger side get
                        // scale 38/20 = 1.9.
                        fontScale = (_state.TileSize - 2) / max;

                        destination = new Rectangle(player.Position.X * _state.TileSize, player.Position.Y * _state.TileSize, _state.TileSize - 1, _state.TileSize - 1);
                        position = new Vector2(player.Position.X * _state.TileSize + 1, (player.Position.Y * _state.TileSize) + _state.TileSize - (fontMeasure.Y * fontScale));
                    } else if (players.Count == 2) {
                        fontScale = (_state.TileSize / 2 - 2) / max;
                        if (iter == 0) {
                            destination = new Rectangle(player.Position.X * _state.TileSize, player.Position.Y * _state.TileSize, _state.TileSize / 2 - 1, _state.TileSize - 1);
                            position = new Vector2(player.Position.X * _state.TileSize + 1, (player.Position.Y * _state.TileSize) + _state.TileSize - (fontMeasure.Y * fontScale));
                        } else {
                            destination = new Rectangle((player.Position.X * _state.TileSize) + (_state.TileSize / 2), player.Position.Y * _state.TileSize, _state.TileSize / 2 - 1, _state.TileSize - 1);
                            position = new Vector2((player.Position.X * _state.TileSize) + (_state.TileSize / 2) + 1, (player.Position.Y * _state.TileSize) + _state.TileSize - (fontMeasure.Y * fontScale));
                        }

                        iter++;
                    } else if (players.Count >= 3) {
                        fontScale = (_state.TileSize / 2 - 2) / max;
                        switch (iter) {
                            case 0:
                                destination = new Rectangle(player.Position.X * _state.TileSize, player.Position.Y * _state.TileSize, _state.TileSize / 2 - 1, _state.TileSize / 2 - 1);
                                position = new Vector2(player.Position.X * _state.TileSize + 1, (player.Position.Y * _state.TileSize) + (_state.TileSize / 2) - (fontMeasure.Y * fontScale));
                                break;
                            case 1:
                                destination = new Rectangle((player.Position.X * _state.TileSize) + (_state.TileSize / 2), player.Position.Y * _state.TileSize, _state.TileSize / 2 - 1, _state.TileSize / 2 - 1);
                                position = new Vector2((player.Position.X * _state.TileSize) + (_state.TileSize / 2) + 1, (player.Position.Y * _state.TileSize) + (_state.TileSize / 2) - (fontMeasure.Y * fontScale));
                                break;
                            case 2:
                                destination = new Rectangle(player.Position.X * _state.TileSize, (player.Position.Y * _state.TileSize) + (_state.TileSize / 2), _state.TileSize / 2 - 1, _state.TileSize / 2 - 1);
                                position = new Vector2(player.Position.X * _state.TileSize + 1, (player.Position.Y * _state.TileSize) + _state.TileSize - (fontMeasure.Y * fontScale));
                                break;
                            case 3:
                            default:
                                destination = new Rectangle((player.Position.X * _state.TileSize) + (_state.TileSize / 2), (player.Position.Y * _state.TileSize) + (_state.TileSize / 2), _state.TileSize / 2 - 1, _state.TileSize / 2 - 1);
                                position = new Vector2((player.Position.X * _state.TileSize) + (_state.TileSize / 2) + 1, (player.Position.Y * _state.TileSize) + _state.TileSize - (fontMeasure.Y * fontScale));
                                break;
                        }
                        iter++;
                    }

                    ShapeExtensions.DrawRectangle(_spriteBatch, destination, col, 2f);
                    _spriteBatch.DrawString(font, player.Initials, position, col, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
                }
            }

            foreach (Player? player in _sessionData.Players) {
                if (IsOffscreen(player.Position)) {
                    DrawPlayerPointer(player);
                }
            }
        }

        /// <summary>
        /// Draws each ping as a circle of radius TileSize/4, outlined as thick as its radius, plus
        /// three rings that grow by up to one tile and fade. A ping outside the map area gets an
        /// edge pointer instead. StartTime is set the first time a ping is drawn, and pings older
        /// than PingDuration milliseconds are removed in a second pass. The keys are copied first,
        /// so removals do not disturb the loops.
        /// </summary>
        private void DrawRipple(GameTime gameTime) {
            _spriteBatch.Begin(SpriteSortMode.Deferred,
                                   BlendState.NonPremultiplied,
                                   null,
                                   null,
                                   null,
                                   null,
                                  Matrix.CreateTranslation(_state.ViewportCenter)
                                 );
            const int frequency = 2000;
            float start = _state.TileSize / 4f;
            float step = _state.TileSize;
            const int amount = 3;

            Guid[] keys = _sessionData.Pings.Keys.ToArray();

            foreach (Guid guid in keys) {
                if (_sessionData.Pings.TryGetValue(guid, out Ping? ping)) {
                    if (ping.StartTime == 0) {
                        ping.StartTime = gameTime.TotalGameTime.TotalMilliseconds;
                    }

                    var x = (ping.X * _state.TileSize) + (_state.TileSize / 2f);
                    var y = (ping.Y * _state.TileSize) + (_state.TileSize / 2f);

                    var cell = new Tile { X = ping.X, Y = ping.Y };

                    if (IsOffscreen(cell)) {
                        DrawPingPointer(ping, gameTime);
                    } else {

                        ShapeExtensions.DrawCircle(_spriteBatch, new Vector2(x, y), start, 20, ping.Player.Color.ToColor(), start);
                        for (var iter = 0; iter < amount; iter++) {
                            var progress = Easings.Interpolate((((float)gameTime.TotalGameTime.TotalMilliseconds) + (iter * (float)frequency / amount)) % frequency / frequency, Easings.Functions.CircularIn);
                            ShapeExtensions.DrawCircle(_spriteBatch, new Vector2(x, y), start + (step * progress), 20, new Color(ping.Player.Color.ToColor(), 1f - progress), 2f + (5 * (1f - progress)));
                        }
                    }
                }
            }

            foreach (Guid guid in keys) {
                if (_sessionData.Pings.TryGetValue(guid, out Ping? ping)) {
                    if (gameTime.TotalGameTime.TotalMilliseconds - ping.StartTime > Settings.Instance.PingDuration) {
                        _sessionData.Pings.TryRemove(guid, out Ping _);
                    }
                }
            }

            _spriteBatch.End();
        }

        /// <summary>
        /// Draws a room as a white rectangle between its two snap points, using the same Index
        /// offsets as DrawLine; ends that share an x or a y draw nothing. When exactly one axis
        /// runs backwards, the rectangle starts at the smaller coordinate on that axis so its size
        /// stays positive.
        /// </summary>
        private void DrawRoom(Room room) {
            var start_x = room.Start.X * _state.TileSize;
            var start_y = room.Start.Y * _state.TileSize;
            var end_x = room.End.X * _state.TileSize;
            var end_y = room.End.Y * _state.TileSize;
            switch (room.Start.Index) {
                case 2:
                    start_x += _state.TileSize / 2;
                    break;
                case 3:
                    start_y += _state.TileSize / 2;
                    break;
                case 4:
                    start_x += _state.TileSize / 2;
                    start_y += _state.TileSize / 2;
                    break;
                case 1:
                default:
                    break;
            }

            switch (room.End.Index) {
                case 2:
                    end_x += _state.TileSize / 2;
                    break;
                case 3:
                    end_y += _state.TileSize / 2;
                    break;
                case 4:
                    end_x += _state.TileSize / 2;
                    end_y += _state.TileSize / 2;
                    break;
                case 1:
                default:
                    break;
            }
            if (start_x != end_x && start_y != end_y) {
                if (start_x < end_x && start_y < end_y) {
                    _spriteBatch.Draw(_whiteRectangle, new Rectangle(start_x, start_y, end_x - start_x, end_y - start_y), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    return;
                }

                if (start_x > end_x && start_y > end_y) {
                    _spriteBatch.Draw(_whiteRectangle, new Rectangle(start_x, start_y, end_x - start_x, end_y - start_y), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    return;
                }

                if (end_y < start_y) {
                    _spriteBatch.Draw(_whiteRectangle, new Rectangle(start_x, end_y, end_x - start_x, start_y - end_y), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                }

                if (end_x < start_x) {
                    _spriteBatch.Draw(_whiteRectangle, new Rectangle(end_x, start_y, start_x - end_x, end_y - start_y), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                }
            }
        }

        /// <summary>
        /// Marks the snap point with a red circle of radius TileSize/6. Once a start exists, it
        /// previews the rectangle in translucent red, labelled with its width and height in tiles.
        /// Delete mode widens a zero-width or zero-height span before adding the snap offsets, as
        /// DrawDelete does, so the preview matches the drawn strip.
        /// </summary>
        private void DrawRoomPreview() {
            if (_state.InsertMode == InsertMode.NewRoom || _state.InsertMode == InsertMode.NewDelete) {
                if (_state.SelectedSnapPoint is not null) {
                    Vector2 circlePos = new Vector2(_state.SelectedSnapPoint.X * _state.TileSize, _state.SelectedSnapPoint.Y * _state.TileSize);
                    switch (_state.SelectedSnapPoint.Index) {
                        case 2:
                            circlePos.X += _state.TileSize / 2;
                            break;
                        case 3:
                            circlePos.Y += _state.TileSize / 2;
                            break;
                        case 4:
                            circlePos.Y += _state.TileSize / 2;
                            circlePos.X += _state.TileSize / 2;
                            break;
                        case 1:
                        default:
                            break;
                    }
                    ShapeExtensions.DrawCircle(_spriteBatch, circlePos, _state.TileSize / 6f, 50, Color.Red, 2f);

                    if (_state.LineStart is not null) {

                        var startX = _state.LineStart.X * _state.TileSize;
                        var startY = _state.LineStart.Y * _state.TileSize;
                        var endX = _state.SelectedSnapPoint.X * _state.TileSize;
                        var endY = _state.SelectedSnapPoint.Y * _state.TileSize;
                        if (_state.InsertMode == InsertMode.NewDelete) {
                            var offset = _state.TileSize / Settings.Instance.TileDeleteDivider;
                            if (startX == endX) {
                                endX += offset;
                                startX -= offset;
                            }
                            if (startY == endY) {
                                endY += offset;
                                startY -= offset;
                            }
                        }
                        switch (_state.LineStart.Index) {
                            case 2:
                                startX += _state.TileSize / 2;
                                break;
                            case 3:
                                startY += _state.TileSize / 2;
                                break;
                            case 4:
                                startX += _state.TileSize / 2;
                                startY += _state.TileSize / 2;
                                break;
                            case 1:
                            default:
                                break;
                        }

                        switch (_state.SelectedSnapPoint.Index) {
                            case 2:
                                endX += _state.TileSize / 2;
                                break;
                            case 3:
                                endY += _state.TileSize / 2;
                                break;
                            case 4:
                                endX += _state.TileSize / 2;
                                endY += _state.TileSize / 2;
                                break;
                            case 1:
                            default:
                                break;
                        }

                        SpriteFont font = _fonts.FirstOrDefault(m => int.Parse(m.Key.Replace("font", "")) > _state.TileSize / 3).Value;
                        if (font is null) {
                            font = _fonts.Last().Value;
                        }

                        var textScale = 1.2f;
                        var subX = Math.Abs(endX - startX);
                        var subY = Math.Abs(endY - startY);
                        // Sizes are shown in tiles, rounded to the nearest half with halves going
                        // up. At TileSize 40 a 90-pixel side is 2.25 tiles; doubled that is 4.5,
                        // which rounds away from zero to 5, and halved gives 2.5.
                        double actualX = (double)subX / _state.TileSize;
                        double actualY = (double)subY / _state.TileSize;
                        actualX = 0.5 * Math.Round(actualX * 2, MidpointRounding.AwayFromZero);
                        actualY = 0.5 * Math.Round(actualY * 2, MidpointRounding.AwayFromZero);

                        var sizeTextX = font.MeasureString($"{actualX}");
                        var sizeTextY = font.MeasureString($"{actualY}");
                        var rotation = 0f;
                        var textX = 0f;
                        var textY = 0f;
                        var offsetX = 0f;
                        var offsetY = 0f;
                        Rectangle hitBox = default;
                        // The width label is centred above the rectangle's top edge, and the
                        // height label sits beside its right edge at mid height. Each orientation
                        // case picks whichever ends are the top-left and bottom-right corners on
                        // screen.
                        if (startX != endX && startY != endY) {

                            if ((startX > endX && startY > endY) || (startX < endX && startY < endY))
                            {
                                hitBox = new Rectangle(startX, startY, endX - startX, endY - startY);
                                if (startX > endX && startY > endY)
                                {
                                    textX = endX + (subX / 2) - (sizeTextX.X / 2);
                                    textY = endY - (sizeTextY.Y * textScale);
                                    offsetX = startX + (sizeTextX.X / 2);
                                    offsetY = endY + (subY / 2) - (sizeTextY.Y / 2);

                                } else if (startX < endX && startY < endY)
                                  {
                                    textX = startX + (subX / 2) - (sizeTextX.X / 2);
                                    textY = startY - (sizeTextY.Y * textScale);
                                    offsetX = endX + (sizeTextX.X / 2);
                                    offsetY = startY + (subY / 2) - (sizeTextY.Y / 2);
                                }

                            } else {
                                if (endY < startY) {
                                    hitBox = new Rectangle(startX, endY, endX - startX, startY - endY);
                                    textX = startX + (subX / 2) - (sizeTextX.X / 2);
                                    textY = endY - (sizeTextY.Y * textScale);
                                    offsetX = endX + (sizeTextX.X / 2);
                                    offsetY = endY + (subY / 2) - (sizeTextY.Y / 2);
                                }

                                if (endX < startX) {
                                    hitBox = new Rectangle(endX, startY, startX - endX, endY - startY);
                                    textX = endX + (subX / 2) - (sizeTextX.X / 2);
                                    textY = startY - (sizeTextY.Y * textScale);
                                    offsetX = startX + (sizeTextX.X / 2);
                                    offsetY = startY + (subY / 2) - (sizeTextY.Y / 2);
                                }

                            }

                            _spriteBatch.Draw(_transparentRedRectangle, hitBox, null, Color.White, rotation, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            _spriteBatch.DrawString(font, $"{actualX}", new Vector2(textX, textY), Color.Red, 0f, Vector2.Zero, textScale,
                                                    SpriteEffects.None, 0f);
                            _spriteBatch.DrawString(font, $"{actualY}", new Vector2(offsetX, offsetY), Color.Red, 0f, Vector2.Zero, textScale,
                                                    SpriteEffects.None, 0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In Overlay mode with an intersection selected, circles the grid corner where the overlay
        /// would be placed.
        /// </summary>
        private void DrawSelectedIntersection() {
            if (_state.InsertMode == InsertMode.Overlay) {
                if (_state.SelectedOverlay.Intersection) {
                    Vector2 circlePos = new Vector2(_state.SelectedOverlay.X * _state.TileSize, _state.SelectedOverlay.Y * _state.TileSize);
                    ShapeExtensions.DrawCircle(_spriteBatch, circlePos, _state.TileSize / 3f, 100, Color.Red, 2f);

                }
            }
        }

        /// <summary>
        /// In Wall mode, draws the selected wall as a red line one tile long from its grid point,
        /// along x for Rotation 0 and along y for Rotation 1.
        /// </summary>
        private void DrawSelectedWall() {
            if (_state.InsertMode == InsertMode.Wall) {
                Vector2 pos = new Vector2(_state.SelectedWall.X * _state.TileSize, _state.SelectedWall.Y * _state.TileSize);
                ShapeExtensions.DrawLine(_spriteBatch, pos, _state.TileSize, MathHelper.ToRadians(90 * _state.SelectedWall.Rotation), Color.Red, 2f);
            }
        }

        /// <summary>
        /// Loads each tile's texture by ID from the tiles folder; ContentManager hands back its
        /// cached asset after a name's first load. Textures are scaled so their width is one tile
        /// and rotated 90 degrees per Rotation step about their centre, which is placed at the
        /// cell's centre.
        /// </summary>
        private void DrawTiles() {
            for (var index = 0; index < _sessionData.Map.Values.Count; index++) {
                Tile? tile = _sessionData.Map.Values.ElementAt(index);
                Texture2D? texture = Content.Load<Texture2D>($"tiles/{tile.ID}");
                var x = (tile.X * _state.TileSize) + (_state.TileSize / 2f);
                var y = (tile.Y * _state.TileSize) + (_state.TileSize / 2f);
                _spriteBatch.Draw(texture, new Vector2(x, y), null, Color.White,
                                   MathHelper.ToRadians(90 * tile.Rotation),
                                   new Vector2(texture.Width / 2, texture.Height / 2), _state.TileSize / (float)texture.Width, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Scales each wall texture so its height is one tile, then centres its thickness on the
        /// grid line. Rotation 1 draws it unrotated, running down from the point, shifted left by
        /// half the scaled width. Rotation 0 turns it -90 degrees about the point, so it runs right
        /// with its width pointing up, and shifts it down by that half width. A null ID looks up
        /// the empty key.
        /// </summary>
        private void DrawWalls() {
            for (var index = 0; index < _sessionData.Walls.Values.Count; index++) {
                Wall? wall = _sessionData.Walls.Values.ElementAt(index);
                Texture2D? texture = _wallsContent[wall.ID ?? ""];
                var textureScale = _state.TileSize / (float)texture.Height;
                var offset = textureScale * texture.Width / 2;
                var x = wall.X * _state.TileSize;
                var y = wall.Y * _state.TileSize;
                if (wall.Rotation == 1) {
                    x -= (int)offset;
                } else if (wall.Rotation == 0) {
                    y += (int)offset;
                }

                _spriteBatch.Draw(texture, new Vector2(x, y), null, Color.White,
                                   MathHelper.ToRadians(90 * (wall.Rotation - 1)),
                                   new Vector2(0, 0), textureScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Keeps a copy of the note as SelectedNote and opens a modal NoteWindow on the note passed
        /// in, titled with the note's cell.
        /// </summary>
        private void EditNote(Note note) {
            _state.SelectedNote = new Note { X = note.X, Y = note.Y, Text = note.Text };
            new NoteWindow(_communicationManager, note).ShowInModalWindow(_desktop, $" Note on {note.X}:{note.Y}");
        }

        /// <summary>
        /// Finds where the path from the map area's centre to the target cell's centre crosses the
        /// area's border, and builds a small closed triangle pointing outward there. The left, top
        /// and bottom bars and the right inset are each widened by half a tile, all in map pixels
        /// since ViewportCenter is subtracted. Returns false, with an empty array, when no edge is
        /// crossed between the two points.
        /// </summary>
        private bool GetPointerVector(Point target, out Vector2[] points) {
            var halfTile = _state.TileSize / 2;

            var sideBar = 200 + halfTile;
            var topBar = 75 + halfTile;
            var bottomBar = 25 + halfTile;
            var endingOffset = halfTile;

            points = Array.Empty<Vector2>();

            Point center = new Point((Window.ClientBounds.Width + sideBar) / 2 - (int)_state.ViewportCenter.X,
                                     Window.ClientBounds.Height / 2 - (int)_state.ViewportCenter.Y);
            var vectorA = new Vector2(center.X, center.Y);

            var vectorUI = new Vector2((target.X * _state.TileSize) + halfTile, (target.Y * _state.TileSize) + halfTile);

            var sAB = new Vector2(Window.ClientBounds.Width - _state.ViewportCenter.X - endingOffset, topBar - _state.ViewportCenter.Y);
            var eAB = new Vector2(Window.ClientBounds.Width - _state.ViewportCenter.X - endingOffset, Window.ClientBounds.Height - _state.ViewportCenter.Y - bottomBar);

            // Each value is the fraction t along the centre-to-target path where the path meets
            // one edge's line. Only 0 < t < 1 lies between the two points. A parallel edge divides
            // by zero in float, giving infinity or NaN, which the filter rejects. For example,
            // centre x 600, target x 1400 and a right edge at x 980 give t = 380/800 = 0.475.
            var rightDeterminate = (((eAB.X - sAB.X) * (vectorA.Y - sAB.Y)) - ((eAB.Y - sAB.Y) * (vectorA.X - sAB.X))) /
                                   (((eAB.Y - sAB.Y) * (vectorUI.X - vectorA.X)) - ((eAB.X - sAB.X) * (vectorUI.Y - vectorA.Y)));

            sAB = new Vector2(sideBar - _state.ViewportCenter.X, topBar - _state.ViewportCenter.Y);
            eAB = new Vector2(Window.ClientBounds.Width - _state.ViewportCenter.X, topBar - _state.ViewportCenter.Y);
            var topDeterminate = (((eAB.X - sAB.X) * (vectorA.Y - sAB.Y)) - ((eAB.Y - sAB.Y) * (vectorA.X - sAB.X))) /
                                 (((eAB.Y - sAB.Y) * (vectorUI.X - vectorA.X)) - ((eAB.X - sAB.X) * (vectorUI.Y - vectorA.Y)));

            sAB = new Vector2(sideBar - _state.ViewportCenter.X, topBar - _state.ViewportCenter.Y);
            eAB = new Vector2(sideBar - _state.ViewportCenter.X, Window.ClientBounds.Height - _state.ViewportCenter.Y - bottomBar);

            var leftDeterminate = (((eAB.X - sAB.X) * (vectorA.Y - sAB.Y)) - ((eAB.Y - sAB.Y) * (vectorA.X - sAB.X))) /
                                  (((eAB.Y - sAB.Y) * (vectorUI.X - vectorA.X)) - ((eAB.X - sAB.X) * (vectorUI.Y - vectorA.Y)));

            sAB = new Vector2(sideBar - _state.ViewportCenter.X, Window.ClientBounds.Height - _state.ViewportCenter.Y - bottomBar);
            eAB = new Vector2(Window.ClientBounds.Width - _state.ViewportCenter.X, Window.ClientBounds.Height - _state.ViewportCenter.Y - bottomBar);

            var bottomDeterminate = (((eAB.X - sAB.X) * (vectorA.Y - sAB.Y)) - ((eAB.Y - sAB.Y) * (vectorA.X - sAB.X))) /
                                    (((eAB.Y - sAB.Y) * (vectorUI.X - vectorA.X)) - ((eAB.X - sAB.X) * (vectorUI.Y - vectorA.Y)));

            List<float> allDeterminates = new List<float> { rightDeterminate, topDeterminate, leftDeterminate, bottomDeterminate };
            // The smallest valid t is the first edge crossed, and its position in the list picks
            // the arrow: 0 right, 1 top, 2 left, 3 bottom. The tip is pushed outward by half a
            // tile, and the two back corners sit 20 pixels behind it and 10 to either side. The
            // fourth point repeats the tip to close the outline.
            if (allDeterminates.Any(u => u > 0 && u < 1)) {
                var closestDeterminate = allDeterminates.Where(u => u > 0 && u < 1).Min();
                var index = allDeterminates.IndexOf(closestDeterminate);
                var intersectX = vectorA.X + (closestDeterminate * (vectorUI.X - vectorA.X));
                var intersectY = vectorA.Y + (closestDeterminate * (vectorUI.Y - vectorA.Y));

                switch (index) {
                    case 0:
                        intersectX += halfTile;
                        points = new Vector2[] { new Vector2(intersectX, intersectY), new Vector2(intersectX - 20, intersectY - 10), new Vector2(intersectX - 20, intersectY + 10), new Vector2(intersectX, intersectY) };
                        break;
                    case 1:
                        intersectY -= halfTile;
                        points = new Vector2[] { new Vector2(intersectX, intersectY), new Vector2(intersectX - 10, intersectY + 20), new Vector2(intersectX + 10, intersectY + 20), new Vector2(intersectX, intersectY) };
                        break;
                    case 2:
                        intersectX -= halfTile;
                        points = new Vector2[] { new Vector2(intersectX, intersectY), new Vector2(intersectX + 20, intersectY + 10), new Vector2(intersectX + 20, intersectY - 10), new Vector2(intersectX, intersectY) };
                        break;
                    case 3:
                        intersectY += halfTile;
                        points = new Vector2[] { new Vector2(intersectX, intersectY), new Vector2(intersectX + 10, intersectY - 20), new Vector2(intersectX - 10, intersectY - 20), new Vector2(intersectX, intersectY) };
                        break;
                    default:
                        break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Works in cells. The map area's corners come from the 200-pixel side offset, the viewport
        /// size and a 20-pixel bottom band, shifted by -ViewportCenter and divided by TileSize into
        /// cell0 and cell1. The shape's start and end snap points are then compared with those
        /// cells. Anything that is neither a Line nor a Room counts as off-screen, so DrawMap skips
        /// it.
        /// </summary>
        private bool IsMapElementOffscreen(BaseMapEntity item) {
            SnapPoint start;
            SnapPoint end;
            if (item is Line line) {
                start = line.Start;
                end = line.End;
            } else if (item is Room room) {
                start = room.Start;
                end = room.End;
            } else {
                return true;
            }

            var visibleTilesX = GraphicsDevice.Viewport.Width / _state.TileSize + 1;
            var visibleTilesY = GraphicsDevice.Viewport.Height / _state.TileSize + 1;
            var padding = 0;
            const int barWidth = 200;
            const int barHeight = 20;
            var p0 = new Point(padding + barWidth - _state.TileSize - (int)_state.ViewportCenter.X,
                               padding + _state.TileSize - (int)_state.ViewportCenter.Y);
            var p1 = new Point((visibleTilesX * _state.TileSize) - (int)_state.ViewportCenter.X,
                               (visibleTilesY * _state.TileSize) - barHeight - (int)_state.ViewportCenter.Y);
            var cell0 = new Point(p0.X / _state.TileSize, p0.Y / _state.TileSize);
            var cell1 = new Point(p1.X / _state.TileSize, p1.Y / _state.TileSize);

            if (start.X < cell0.X && start.Y < cell0.Y && start.X > cell1.X && start.Y > cell1.Y &&
                  end.X < cell0.X && end.Y < cell0.Y && end.X > cell1.X && end.Y > cell1.Y) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests in screen pixels whether a cell's square reaches the band around the map area. The
        /// cell is off-screen when its top-left is at or before 200 - TileSize/2 in x or 75 -
        /// TileSize/2 in y. It is also off-screen when its bottom-right reaches the viewport width
        /// plus TileSize/2, or its height less 25 plus TileSize/2. At TileSize 40 and
        /// ViewportCenter.X 0, cell x 4 starts at 160, at or before 180, so it is off-screen; cell
        /// x 5 at 200 passes that side.
        /// </summary>
        private bool IsOffscreen(Tile position) {
            Point p0 = new Point(200 - _state.TileSize / 2, 75 - _state.TileSize / 2);
            Point p1 = new Point(GraphicsDevice.Viewport.Width + _state.TileSize / 2, GraphicsDevice.Viewport.Height - 25 + _state.TileSize / 2);

            Point p = new Point(position.X * _state.TileSize + (int)_state.ViewportCenter.X, position.Y * _state.TileSize + (int)_state.ViewportCenter.Y);
            Point p2 = new Point(position.X * _state.TileSize + (int)_state.ViewportCenter.X + _state.TileSize, position.Y * _state.TileSize + (int)_state.ViewportCenter.Y + _state.TileSize);
            return p.X <= p0.X || p.Y <= p0.Y || p2.X >= p1.X || p2.Y >= p1.Y;
        }

        /// <summary>
        /// Disposes the old target before making one at the new viewport size. An exception while
        /// rebuilding is caught and written to the console.
        /// </summary>
        private void OnClientSizeChanged(object sender, EventArgs e) {
            _renderTarget?.Dispose();
            try {
                ResetRenderTarget();
            } catch {
                Console.WriteLine("rendertarget dispose exception");
            }
        }

        /// <summary>
        /// Each context menu handler hides the menu first. Delete removes the note held in
        /// SelectedNote, which the right-click handler set to a copy of the stored note.
        /// </summary>
        private void OnContextMenuDeleteNoteClick(object sender, EventArgs e) {
            _desktop.HideContextMenu();
            _sessionData.DeleteNote(_state.SelectedNote);
        }

        /// <summary>
        /// Opens a modal NoteWindow on a fresh Note, titled with the hovered cell, which stayed
        /// fixed while the menu was open.
        /// </summary>
        private void OnContextMenuNewNoteClick(object sender, EventArgs e) {
            _desktop.HideContextMenu();
            new NoteWindow(_communicationManager, new Note()).ShowInModalWindow(_desktop, $" Note on {_state.HoveredTile.X}:{_state.HoveredTile.Y}");
        }

        private void OnContextMenuPingClick(object sender, EventArgs e, Tile location) {
            _desktop.HideContextMenu();
            // The ping goes to the location captured when the menu opened; the returned task is
            // discarded without being awaited.
            _ = _communicationManager.Ping(location);
        }

        private void OnContextMenuViewNoteClick(object sender, EventArgs e) {
            _desktop.HideContextMenu();
            EditNote(_state.SelectedNote);
        }

        /// <summary>
        /// These handlers set the connection status label. They are async Task methods because the
        /// connection's Closed, Reconnecting and Reconnected events take Task-returning handlers,
        /// and Task.Yield gives each body an await.
        /// </summary>
        private async Task OnHubDisconnected(Exception? arg) {
            _mainWidget.lblConnectionStatus.Text = "Disconnected";
            await Task.Yield();
        }

        private async Task OnHubReconnected(string? arg) {
            _mainWidget.lblConnectionStatus.Text = "Connected";
            await Task.Yield();
        }

        private async Task OnHubReconnecting(Exception? arg) {
            _mainWidget.lblConnectionStatus.Text = "Reconnecting";
            await Task.Yield();
        }

        /// <summary>
        /// Makes the clicked overlay the current one. It stores the button's Id, calls
        /// ClearSelection on the main widget, gives this button a red 2-pixel border and switches
        /// to Overlay mode, so Update starts choosing overlay positions.
        /// </summary>
        private void OnOverlayButtonClicked(object sender, EventArgs e) {
            _state.CurrentOverlayId = ((ImageButton)sender).Id;
            _mainWidget.ClearSelection();
            ((ImageButton)sender).Border = new SolidBrush(Color.Red);
            ((ImageButton)sender).BorderThickness = new Thickness(2);
            _state.InsertMode = InsertMode.Overlay;
        }

        /// <summary>
        /// Shows the hovered button's Id in the shared label through the desktop's context menu, 10
        /// pixels right of and below the pointer; leaving the button hides it again.
        /// </summary>
        private void OnTileButtonTouchEntered(object sender, EventArgs e) {
            Point mouse = Mouse.GetState().Position;
            mouse.X += 10;
            mouse.Y += 10;
            _lblOverlayName.Visible = true;
            _lblOverlayName.Text = ((ImageButton)sender).Id;
            _desktop.ShowContextMenu(_lblOverlayName, mouse);
        }

        private void OnTileButtonTouchLeft(object sender, EventArgs e) {
            _desktop.HideContextMenu();
            _lblOverlayName.Visible = false;
        }

        /// <summary>
        /// Each user edit to the search box rebuilds the overlay grid, using the new text as the
        /// filter.
        /// </summary>
        private void OnTxtOverlaySearchChange(object sender, ValueChangedEventArgs<string> e) {
            AddItemToToolGrid(_mainWidget.GridOverlays, OnOverlayButtonClicked, _spriteSheet, e.NewValue);
        }

        /// <summary>
        /// Same steps as the overlay handler, but for walls: it stores CurrentWallId and switches
        /// to Wall mode, so Update starts choosing the closest wall.
        /// </summary>
        private void OnWallButtonClicked(object sender, EventArgs e) {
            _state.CurrentWallId = ((ImageButton)sender).Id;
            _mainWidget.ClearSelection();
            ((ImageButton)sender).Border = new SolidBrush(Color.Red);
            ((ImageButton)sender).BorderThickness = new Thickness(2);
            _state.InsertMode = InsertMode.Wall;
        }

        /// <summary>
        /// Creates the map target at the viewport's size with no mipmaps, depth buffer or
        /// multisampling. DiscardContents lets the device drop its pixels when another target is
        /// bound; DrawMap clears the target every frame anyway.
        /// </summary>
        private void ResetRenderTarget() {
            _renderTarget = new RenderTarget2D(GraphicsDevice,
                                               GraphicsDevice.Viewport.Width,
                                               GraphicsDevice.Viewport.Height,
                                               false,
                                               SurfaceFormat.Color,
                                               DepthFormat.None,
                                               0,
                                               RenderTargetUsage.DiscardContents
                                              );
        }
    }
}
