/*
 * Lets a user either sign in, or create an account and then sign in, from a panel hosted as the
 * content of a Myra window. Two radio buttons switch modes by toggling the visibility of the extra
 * name fields and of the two action buttons, and by retitling the containing window. Each action
 * button validates its fields and calls CommunicationManager. On a non-null authentication
 * response it publishes a LoginSuccesfulMessage on the TinyMessenger hub and closes the window.
 * Failures are shown in the error label instead of being rethrown, and only the two-argument
 * constructor wires any handlers.
 */
using Microsoft.Xna.Framework;
using Myra.Graphics2D.UI;
using Refit;
using Sentry;
using Sledgemapper.Messages;
using Sledgemapper.Shared.Entities;
using System;
using System.Linq;
using TinyMessenger;

namespace Sledgemapper.UI
{
    public class LoginRegisterWindow : VerticalStackPanel
    {
        /// <summary>
        /// Holds the response of the last login call. Code after the try block reads it to fill the
        /// published message, so it is set before successful can become true.
        /// </summary>
        private AuthenticateResponse _authResponse;

        private readonly CommunicationManager CommunicationManager;
        private readonly TinyMessengerHub _messenger;

        public RadioButton RdoLogin;
        public RadioButton RdoRegister;

        public TextBox TxtEmail;
        public TextBox TxtPassword;

        public Label LblFirstname;
        public Label LblLastname;
        public Label LblInitials;
        public TextBox TxtFirstname;
        public TextBox TxtLastname;
        public TextBox TxtInitials;

        public TextButton BtnLogin;
        public TextButton BtnRegister;

        public Label LblLoginError;

        /// <summary>
        /// Builds the layout only: no handlers and no services are attached, so the buttons and
        /// radio buttons do nothing with this constructor.
        /// </summary>
        public LoginRegisterWindow()
        {
            BuildUI();
        }

        public LoginRegisterWindow(CommunicationManager communicationManager, TinyMessengerHub messenger)
        {
            BuildUI();

            this.CommunicationManager = communicationManager;
            this._messenger = messenger;

            // Starts in login mode, which matches BuildUI, where the name rows and BtnRegister are
            // hidden and BtnLogin is shown.
            RdoLogin.IsPressed = true;

            // Each mode switch sets all eight visibility flags explicitly, so clicking the same
            // radio button again leaves the layout unchanged. GetContainingWindow runs at click
            // time, so the panel must already sit inside a window.
            RdoLogin.Click += (s, e) =>
            {
                TxtFirstname.Visible = false;
                TxtLastname.Visible = false;
                TxtInitials.Visible = false;
                LblFirstname.Visible = false;
                LblLastname.Visible = false;
                LblInitials.Visible = false;
                BtnLogin.Visible = true;
                BtnRegister.Visible = false;
                this.GetContainingWindow().Title = "Login";
            };
            RdoRegister.Click += (s, e) =>
            {
                TxtFirstname.Visible = true;
                TxtLastname.Visible = true;
                TxtInitials.Visible = true;
                LblFirstname.Visible = true;
                LblLastname.Visible = true;
                LblInitials.Visible = true;
                BtnLogin.Visible = false;
                BtnRegister.Visible = true;
                this.GetContainingWindow().Title = "Register";
            };

            BtnRegister.Click += OnButtonRegisterClick;
            BtnLogin.Click += OnButtonLoginClick;
        }

        /// <summary>
        /// Registers the account, then logs in with the same email and password so the new account
        /// is signed in at once. The email text is sent as both username and email.
        /// </summary>
        private async void OnButtonRegisterClick(object sender, EventArgs e)
        {
            var valid = true;

            var button = (TextButton)sender;
            // The button is disabled while a request runs, and this check drops clicks that arrive
            // in that time.
            if (!button.Enabled)
                return;

            // The non-short-circuit & runs every ValidateTextbox call, so each invalid field gets
            // its own feedback instead of the check stopping at the first failure. valid only
            // seeds the chain with true.
            if (!
            (
                valid 
                & TxtEmail.ValidateTextbox() 
                & TxtPassword.ValidateTextbox()
                & TxtFirstname.ValidateTextbox()
                & TxtLastname.ValidateTextbox()
                & TxtInitials.ValidateTextbox()
            ))
            {
                LblLoginError.Text = "Please complete all the fields";
                LblLoginError.Visible = true;
                return;
            }

            var successful = false;
            try
            {
                // Disabling the button and showing Wait... before the first await blocks a second
                // request. The finally block restores both on every path.
                button.Enabled = false;
                button.Text = "Wait...";
                LblLoginError.Text = "";
                LblLoginError.Visible = false;

                var reg = await CommunicationManager.Register(new RegisterModel()
                {
                    Username = TxtEmail.Text,
                    Email = TxtEmail.Text,
                    Password = TxtPassword.Text,
                    FirstName = TxtFirstname.Text,
                    LastName = TxtLastname.Text,
                    Initials = TxtInitials.Text
                });

                // Only an explicit true result leads to the login call. Otherwise the label shows
                // the first server error, or null text when Errors has no entries.
                if (reg.Result == true)
                {
                    var auth = await CommunicationManager.Login(new AuthenticateModel()
                    {
                        Username = TxtEmail.Text,
                        Password = TxtPassword.Text
                    });

                    _authResponse = auth;
                    // A null login response leaves successful false, so the window stays open with
                    // no error text shown.
                    successful = _authResponse != null;
                }
                else
                {
                    LblLoginError.Text = reg.Errors.FirstOrDefault();
                    LblLoginError.Visible = true;
                }
            }
            catch (ApiException ae)
            {
                LblLoginError.Text = ae.Content;
                LblLoginError.Visible = true;
            }
            catch (Exception)
            {
                LblLoginError.Text = "Can't connect to the server";
                LblLoginError.Visible = true;
            }
            finally
            {
                // Restores the caption of the Register button; the login handler restores its own
                // caption.
                button.Enabled = true;
                button.Text = "Register";
            }

            // Publishing and closing run after finally and outside the try, so exceptions from
            // them are not caught by the handlers above.
            if (successful)
            {
                _messenger.Publish(new LoginSuccesfulMessage(this) { UserName = _authResponse.Username, Initials = _authResponse.Initials });
                this.GetContainingWindow().Close();
            }
        }

        /// <summary>
        /// Signs in with the email as both username and email. Unlike the register handler, it
        /// reads the fields from the LoginRegisterWindow that is the content of the button's
        /// enclosing Window, not from this instance.
        /// </summary>
        private async void OnButtonLoginClick(object sender, EventArgs e)
        {
            var valid = true;

            //the best hack so far..
            var button = (TextButton)sender;
            // The button must sit inside a Window, because this loop has no other exit; a null
            // Parent along the way would end it with an exception.
            var container = button.Parent;
            while (!(container is Window))
            {
                container = container.Parent;
            }
            var localWindow = (Window)container;
            // The window's content is required to be a LoginRegisterWindow; if it is not,
            // localContent is null and every field access below fails.
            var localContent = localWindow.Content as LoginRegisterWindow;

            // This enabled check comes after the window lookup, so the lookup also runs for clicks
            // that are then ignored.
            if (!button.Enabled)
                return;

            // Both validations always run because & does not short-circuit, so each field shows
            // its own state.
            if (!
            (
                valid
                & localContent.TxtEmail.ValidateTextbox()
                & localContent.TxtPassword.ValidateTextbox()
            ))
            {
                localContent.LblLoginError.Text = "Username or password is not valid";
                localContent.LblLoginError.Visible = true;
                return;
            }
            
            var successful = false;
            try
            {
                // Same guard as in the register handler: the button stays disabled from here until
                // the finally block.
                button.Enabled = false;
                button.Text = "Wait...";
                localContent.LblLoginError.Text = "";
                localContent.LblLoginError.Visible = false;
 
                var auth = await CommunicationManager.Login(new AuthenticateModel()
                {
                    Username = localContent.TxtEmail.Text,
                    Email = localContent.TxtEmail.Text,
                    Password = localContent.TxtPassword.Text
                });

                _authResponse = auth;
                // A null response keeps the window open without any error text.
                successful = _authResponse != null;
            }
            catch (ApiException ae)
            {
                localContent.LblLoginError.Text = ae.Content;
                localContent.LblLoginError.Visible = true;
            }
            catch (Exception)
            {
                localContent.LblLoginError.Text = "Can't connect to the server";
                localContent.LblLoginError.Visible = true;
            }
            finally
            {
                button.Enabled = true;
                // Restores the caption of the Login button, which BuildUI set to the same text.
                button.Text = "Login";
            }

            // Closes the window found by the parent walk, the same one whose content was read,
            // rather than calling GetContainingWindow.
            if (successful)
            {
                _messenger.Publish(new LoginSuccesfulMessage(this) { UserName = _authResponse.Username, Initials = _authResponse.Initials });
                localWindow.Close();
            }
        }

        /// <summary>
        /// Stacks the radio-button row, a two-column grid of captions and text boxes, both action
        /// buttons and the error label, in that order. Grid rows 2 to 4 and BtnRegister start
        /// hidden, which is the login-mode layout.
        /// </summary>
        private void BuildUI()
        {
            RdoLogin = new RadioButton("") 
            { 
                Text = "  Login",
                Id = nameof(RdoLogin)
            };
            RdoRegister = new RadioButton("") 
            { 
                Text = "  Register", 
                Id = nameof(RdoRegister)
            };

            var grpLogin = new HorizontalStackPanel
            {
                Spacing = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            grpLogin.Widgets.Add(RdoLogin);
            grpLogin.Widgets.Add(RdoRegister);

            var lblUsernameCaption = new Label("")
            {
                Text = "Username",
            };
            var lblPasswordCaption = new Label("")
            {
                Text = "Password",
                GridRow = 1
            };

            // Captioned Username, but its text is sent as both the username and the email.
            TxtEmail = new TextBox("")
            {
                Id = nameof(TxtEmail),
                GridColumn = 1,
            };
            TxtPassword = new TextBox("")
            {
                Id = nameof(TxtPassword),
                PasswordField = true,
                GridColumn = 1,
                GridRow = 1
            };
            LblFirstname = new Label("")
            {
                Text = "First name",
                GridRow = 2,
                Visible = false,
                Id = nameof(LblFirstname)
            };
            LblLastname = new Label("")
            {
                Text = "Last name",
                GridRow = 3,
                Visible = false,
                Id = nameof(LblLastname)
            };
            LblInitials = new Label("")
            {
                Text = "Initials",
                GridRow = 4,
                Visible = false,
                Id = nameof(LblInitials)
            };
            TxtFirstname = new TextBox("")
            {
                Id = nameof(TxtFirstname),
                GridColumn = 1,
                GridRow = 2,
                Visible = false,
            };
            TxtLastname = new TextBox("")
            {
                Id = nameof(TxtLastname),
                GridColumn = 1,
                GridRow = 3,
                Visible = false,
            };
            TxtInitials = new TextBox("")
            {
                Id = nameof(TxtInitials),
                GridColumn = 1,
                GridRow = 4,
                Visible = false,
            };

            // The first column is fixed at 80 pixels for captions, and the second fills what
            // remains of the 400-pixel panel after padding and column spacing.
            var grid = new Grid
            {
                ColumnSpacing = 25,
                RowSpacing = 10,
                ColumnsProportions =
                {
                    new Proportion
                    {
                        Type = ProportionType.Pixels,
                        Value = 80
                    },
                    new Proportion
                    { 
                        Type = ProportionType.Fill
                    }
                }
            };

            grid.Widgets.Add(lblUsernameCaption);
            grid.Widgets.Add(lblPasswordCaption);
            grid.Widgets.Add(TxtEmail);
            grid.Widgets.Add(TxtPassword);
            grid.Widgets.Add(LblFirstname);
            grid.Widgets.Add(LblLastname);
            grid.Widgets.Add(LblInitials);
            grid.Widgets.Add(TxtFirstname);
            grid.Widgets.Add(TxtLastname);
            grid.Widgets.Add(TxtInitials);

            BtnLogin = new TextButton("")
            {
                Text = "Login",
                Width = 70,
                Height = 20,
                Padding = new Myra.Graphics2D.Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center,
                Id = nameof(BtnLogin)
            };
            // Both buttons stay in the stack at all times. Only their Visible flags change, so
            // after either radio handler runs, exactly one action button is visible.
            BtnRegister = new TextButton("")
            {
                Text = "Register",
                Visible = false,
                Width = 70,
                Height = 20,
                Padding = new Myra.Graphics2D.Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center,
                Id = nameof(BtnRegister)
            };

            // Starts hidden. Every path that sets Visible to true sets Text first, so the initial
            // text is replaced before it is ever shown.
            LblLoginError = new Label("")
            {
                Text = "Email",
                TextColor = Color.FromNonPremultiplied(r: 254, g: 57, b: 48, a: 255),
                HorizontalAlignment = HorizontalAlignment.Center,
                Visible = false,
                Id = nameof(LblLoginError)
            };

            Spacing = 13;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Width = 400;
            Padding = new Myra.Graphics2D.Thickness(10);

            Widgets.Add(grpLogin);
            Widgets.Add(grid);
            Widgets.Add(BtnLogin);
            Widgets.Add(BtnRegister);
            Widgets.Add(LblLoginError);
        }
    }
}
