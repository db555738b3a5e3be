/*
 * Edits a note's text in a two-row grid. The top row is a scrollable multiline text box that fills
 * the space; the bottom row holds the Cancel and Ok buttons. Ok builds a new Note from the
 * coordinates in State.Instance.SelectedNote and the edited text, hands it to SessionData.NewNote,
 * and closes the window. Cancel closes the window without saving.
 */
using Myra.Graphics2D;
using Myra.Graphics2D.UI;
using Sledgemapper.Shared;
using Sledgemapper.Shared.Entities;
using System;

namespace Sledgemapper.UI
{
    public class NoteWindow : Grid
    {
        private readonly CommunicationManager CommunicationManager;
        private readonly Note Note;

        public TextBox NoteText;
        public TextButton BtnCancel;
        public TextButton BtnOk;

        public NoteWindow()
        {
            BuildUI();
        }

        /// <summary>
        /// Fills the text box with the given note's text. BuildUI must run first because it creates
        /// NoteText and the buttons.
        /// </summary>
        public NoteWindow(CommunicationManager communicationManager, Note note)
        {
            BuildUI();

            NoteText.Text = note.Text;
            Note = note;
            CommunicationManager = communicationManager;

            BtnOk.Click += OnButtonNoteOkClick;
            BtnCancel.Click += OnButtonNoteCancelClick;
        }

        private void OnButtonNoteOkClick(object sender, EventArgs e)
        {
            var (window, content) = ((TextButton)sender).GetParentContentInWindow<NoteWindow>();

            // X and Y come from the shared SelectedNote, not the note passed to the constructor,
            // so the caller must set SelectedNote before this window opens.
            var note = new Note {
                X = State.Instance.SelectedNote.X,
                Y = State.Instance.SelectedNote.Y,
                Text = content.NoteText.Text
            };

            CommunicationManager.SessionData.NewNote(note);

            window.Close();
        }

        private void OnButtonNoteCancelClick(object sender, EventArgs e)
        {
            // Only the window is needed, so the generic Widget content type is enough.
            var (window, _) = ((TextButton)sender).GetParentContentInWindow<Widget>();
            window.Close();
        }

        private void BuildUI()
        {
            NoteText = new TextBox("")
            {
                Multiline = true,
                Wrap = true,
                VerticalAlignment = VerticalAlignment.Stretch,
                Id = "NoteText"
            };

            ScrollViewer textScroll = new ScrollViewer();
            textScroll.Content = NoteText;

            BtnCancel = new TextButton
            {
                Width = 70,
                Height = 20,

                Padding = new Thickness(5),

                Text = "Cancel",

                HorizontalAlignment = HorizontalAlignment.Center,

                Id = "BtnCancel"
            };

            BtnOk = new TextButton
            {
                Width = 70,
                Height = 20,

                Padding = new Thickness(5),

                Text = "Ok",

                HorizontalAlignment = HorizontalAlignment.Center,

                Id = "BtnOk"
            };

            // Button horizontal stackpanel
            var buttonStack = new HorizontalStackPanel
            {
                Spacing = 10,

                HorizontalAlignment = HorizontalAlignment.Right,

                GridRow = 1
            };

            buttonStack.Widgets.Add(BtnCancel);
            buttonStack.Widgets.Add(BtnOk);

            RowSpacing = 13;
            ColumnsProportions.Add(new Proportion {
                Type = ProportionType.Fill,
            });
            // The fill row lets the text area take all height left after the button row, which is
            // sized by its content.
            RowsProportions.Add(new Proportion {
                Type = ProportionType.Fill,
            });
            RowsProportions.Add(new Proportion
            {
                Type = ProportionType.Auto,
            });
            // The fixed 400 by 300 size sets the editor's area; the text box grows to fill it.
            Width = 400;
            Height = 300;
            Widgets.Add(textScroll);
            Widgets.Add(buttonStack);
        }
    }
}
