using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanraTro
{
    /// <summary>
    /// Interaction logic for SecureTextBoxControl.xaml: a password box that shows each character in a
    /// SecureTextBoxCharacterControl of its own, beside one cursor control that takes the typing.
    /// </summary>
    public partial class SecureTextBoxControl : UserControl
    {
        #region Fields

        /// <summary>
        /// The cursor always sits in _panel. Its index there equals the number of characters left
        /// of it.
        /// </summary>
        private readonly SecureTextBoxCharacterControl _cursor;

        /// <summary>
        /// Set by a press and cleared by the next UnmarkAllCharacters.
        /// </summary>
        private SecureTextBoxCharacterControl _lastControlClicked;

        #endregion

        #region Events

        /// <summary>
        /// Raised when Enter or Tab is pressed in the box, for the dialog that hosts it.
        /// </summary>
        public event EventHandler EnterOrTabPressed;

        #endregion

        #region Constructors

        public SecureTextBoxControl()
        {
            InitializeComponent();
            // Only the cursor blinks and receives the typed text.
            _cursor = new SecureTextBoxCharacterControl(this) { IsCursor = true, IsBlinking = true };
            _panel.Children.Add(_cursor);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The entered password, built from the characters in their order.
        /// </summary>
        public SecureString Password
        {
            get
            {
                // A new read-only SecureString on every get, owned by the caller. A null Character
                // counts as empty.
                var password = new SecureString();
                foreach (var character in Characters)
                {
                    foreach (char c in character.Character ?? "")
                    {
                        password.AppendChar(c);
                    }
                }
                password.MakeReadOnly();
                return password;
            }
        }

        /// <summary>
        /// The character controls in their order, without the cursor.
        /// </summary>
        private List<SecureTextBoxCharacterControl> Characters
        {
            // A fresh list on each call, so callers can change _panel while looping over it.
            get { return _panel.Children.OfType<SecureTextBoxCharacterControl>().Where(c => c != _cursor).ToList(); }
        }

        /// <summary>
        /// How many characters stand left of the cursor.
        /// </summary>
        private int CursorIndex
        {
            get { return _panel.Children.IndexOf(_cursor); }
        }

        #endregion

        #region Adding and removing characters

        public void AddCharacter(SecureTextBoxCharacterControl control, string character)
        {
            // Inserting at the control's index pushes it one place right. For typed "ab", a and
            // then b end up left of the cursor.
            _panel.Children.Insert(_panel.Children.IndexOf(control), new SecureTextBoxCharacterControl(this) { Character = character });
        }

        public void RemoverCharacterAtLeftOfCursor()
        {
            RemoveCharacterAt(CursorIndex - 1);
        }

        public void RemoverCharacterAtRightOfCursor()
        {
            // Panel indexes include the cursor, so the cursor index plus 1 is the child just right
            // of it.
            RemoveCharacterAt(CursorIndex + 1);
        }

        public bool RemoveAllMarkedCharacters()
        {
            var removed = false;
            // Characters is a snapshot, so removing from _panel inside the loop does not disturb
            // the loop.
            foreach (var character in Characters.Where(c => c.IsMarked))
            {
                // The result stays true once any character is removed. Marked characters that
                // cannot be deleted are kept.
                removed |= RemoveCharacter(character);
            }
            return removed;
        }

        private void RemoveCharacterAt(int index)
        {
            // An out-of-range index is ignored, so Backspace at the start and Delete at the end do
            // nothing.
            if (index >= 0 && index < _panel.Children.Count)
            {
                RemoveCharacter((SecureTextBoxCharacterControl)_panel.Children[index]);
            }
        }

        private bool RemoveCharacter(SecureTextBoxCharacterControl character)
        {
            if (!character.IsDeletable)
            {
                return false;
            }
            _panel.Children.Remove(character);
            // Stops the removed control's blink thread.
            character.Dispose();
            return true;
        }

        #endregion

        #region Marking

        /// <summary>
        /// Unmarks every character but the one just clicked, which keeps the marking its click gave it.
        /// </summary>
        public void UnmarkAllCharacters()
        {
            foreach (var character in Characters.Where(c => c != _lastControlClicked))
            {
                character.IsMarked = false;
            }
            _lastControlClicked = null;
        }

        public void MarkAllCharactersToBeginning()
        {
            // Characters excludes the cursor, so taking CursorIndex of them gives exactly the
            // characters left of it. Skip gives those right of it.
            foreach (var character in Characters.Take(CursorIndex))
            {
                character.IsMarked = true;
            }
        }

        public void MarkAllCharactersEnd()
        {
            foreach (var character in Characters.Skip(CursorIndex))
            {
                character.IsMarked = true;
            }
        }

        public void SetLastControlClickt(SecureTextBoxCharacterControl control)
        {
            _lastControlClicked = control;
        }

        #endregion

        #region Moving the cursor

        public void MoveCursorToLeft()
        {
            PlaceCursorAt(CursorIndex - 1);
        }

        public void MoveCursorToRight()
        {
            PlaceCursorAt(CursorIndex + 1);
        }

        public void MoveCursorToBeginning()
        {
            PlaceCursorAt(0);
        }

        public void MoveCursorToEnd()
        {
            // Count - 1 is the last slot, after every character.
            PlaceCursorAt(_panel.Children.Count - 1);
        }

        public void MoveCursorToLeftWithShift()
        {
            // The character passed over is marked before the move.
            if (CursorIndex > 0)
            {
                ((SecureTextBoxCharacterControl)_panel.Children[CursorIndex - 1]).IsMarked = true;
            }
            MoveCursorToLeft();
        }

        public void MoveCursorToRigthWithShift()
        {
            if (CursorIndex < _panel.Children.Count - 1)
            {
                ((SecureTextBoxCharacterControl)_panel.Children[CursorIndex + 1]).IsMarked = true;
            }
            MoveCursorToRight();
        }

        // A click on the cursor itself leaves it where it is.
        public void PlaceCursorAtLeftOfControl(SecureTextBoxCharacterControl control)
        {
            // An index in Characters ignores the cursor, which is the count PlaceCursorAt expects.
            // With a, b, cursor, c, clicking c gives 2, so the cursor stays put.
            PlaceCursorAt(control == _cursor ? CursorIndex : Characters.IndexOf(control));
        }

        public void PlaceCursorAtRightOfControl(SecureTextBoxCharacterControl control)
        {
            PlaceCursorAt(control == _cursor ? CursorIndex : Characters.IndexOf(control) + 1);
        }

        public void PlaceCursorAtRight(SecureTextBoxCharacterControl control)
        {
            PlaceCursorAtRightOfControl(control);
        }

        /// <summary>
        /// Puts the cursor behind the given number of characters and gives it the focus.
        /// </summary>
        private void PlaceCursorAt(int index)
        {
            // The clamp range is 0 to the character count. With 3 characters plus the cursor,
            // Count is 4, so the range is 0 to 3.
            index = Math.Max(0, Math.Min(index, _panel.Children.Count - 1));
            if (index != CursorIndex)
            {
                _panel.Children.Remove(_cursor);
                _panel.Children.Insert(index, _cursor);
            }
            // The moved cursor takes the focus once it is laid out again.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => _cursor.Focus()));
        }

        #endregion

        public void OnEnterOrTabPressed()
        {
            // Copied to a local, so an unsubscribe between the check and the call cannot make it
            // null.
            var handler = EnterOrTabPressed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
