/*
 * Implements one character cell of a SecureTextBoxControl. Each instance holds a Character, can be
 * marked (light blue) or act as the cursor cell (blinking black), and turns keyboard and mouse
 * input into calls on its parent, which owns the cell list, the marking and the cursor position.
 * Only the cursor cell forwards typed text, splitting it into one-character AddCharacter calls.
 * Mouse timing and the last press or release live in static fields shared by every cell, so a
 * double-click can span two cells. Backgrounds are only changed through the UI dispatcher because
 * each cell has its own background blink thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VKeyboard;

namespace LanraTro
{
    /// <summary>
    /// Interaction logic for SecureTextBoxCharacterControl.xaml
    /// </summary>
    public partial class SecureTextBoxCharacterControl : UserControl, IDisposable, ITextInjectable
    {
        /// <summary>
        /// Owner of this cell that receives every editing and cursor call; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private readonly SecureTextBoxControl _parentControl = null;

        /// <summary>
        /// Last mouse press or release seen by any cell; CheckSingleClick compares each release
        /// with it, and both mouse handlers overwrite it.
        /// </summary>
        private static MouseClickData s_staticOldClickedData = null;

        /// <summary>
        /// Both brushes are created only by the constructor that takes a parent; black shows the
        /// cursor, light blue a marked cell.
        /// </summary>
        private readonly Brush _blackBackground;
        private readonly Brush _blueBackground;

        /// <summary>
        /// Brush painted behind the character; the blink thread, IsMarked and
        /// UpdateCursorVisibility all write it, so the last writer wins.
        /// </summary>
        public static DependencyProperty CursorBackgroundProperty =
            DependencyProperty.Register("CursorBackground",
                                         typeof(Brush),
                                         typeof(SecureTextBoxCharacterControl),
                                         new PropertyMetadata(CursorBackgroundChangedCallback));

        /// <summary>
        /// Time of the last mouse release by any cell, and how many releases in a row came less
        /// than 200 ms apart.
        /// </summary>
        static DateTime s_staticMouseUpTime = DateTime.Now;
        static int s_staticMouseClickCount = 0;

        private static void CursorBackgroundChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        public Brush CursorBackground
        {
            get
            {
                return (Brush)GetValue(CursorBackgroundProperty);
            }
            set
            {
                SetValue(CursorBackgroundProperty, value);
            }
        }

        public static DependencyProperty CharacterProperty =
            DependencyProperty.Register("Character",
                                         typeof(String),
                                         typeof(SecureTextBoxCharacterControl),
                                         new PropertyMetadata(CharacterChangedCallback));

        private static void CharacterChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        [System.ComponentModel.Category("Common")]
        public String Character
        {
            get
            {
                return (String)GetValue(CharacterProperty);
            }
            set
            {
                SetValue(CharacterProperty, value);
            }
        }

        private bool _isMarked = false;
        public bool IsMarked
        {
            get
            {
                return _isMarked;
            }
            set
            {
                // Marking is ignored on the cursor cell, so that cell keeps its cursor background.
                if (!this.IsCursor)
                {
                    _isMarked = value;
                    // Invoke runs synchronously on the UI thread, so the setter can be called from
                    // any thread; a false value clears the background rather than restoring a
                    // cursor brush.
                    Application.Current.Dispatcher.Invoke(new ThreadStart(delegate
                    {
                        CursorBackground = _isMarked ? _blueBackground : null;
                    }));
                }
            }
        }

        public bool IsCursor
        {
            get;
            set;
        }

        public bool IsBlinking
        {
            get;
            set;
        }

        /// <summary>
        /// Forwards to the inner text box, not to this UserControl's own enabled state.
        /// </summary>
        public bool IsEnabled
        {
            get { return _textBox.IsEnabled; }
            set { _textBox.IsEnabled = value;  }
        }

        private bool _isDeletable = true;
        public bool IsDeletable
        {
            get 
            { 
                return _isDeletable;
            }
            set 
            {
                _isDeletable = value;
            }
        }

        private bool _loaded = false;

        private bool _stopTimer = false;

        public SecureTextBoxCharacterControl()
        {
            this.InitializeComponent();
            // This constructor creates no brushes and starts no blink thread.
            _loaded = true;
        }

        /// <summary>
        /// Insert character.
        /// </summary>
        /// <param name="str">The character.</param>
        public void InsertText(string str)
        {
            // Replaces the whole value rather than appending to it.
            this.Character = str;
        }


        /// <summary>
        /// Focus the control.
        /// </summary>
        public void Focus()
        {
            this._textBox.Focus();
            // The black background appears at once only when this cell is the cursor; otherwise it
            // is cleared.
            UpdateCursorVisibility(true);
        }

        public void Backspace()
        {
            _parentControl.RemoverCharacterAtLeftOfCursor();
        }

        public SecureTextBoxCharacterControl(SecureTextBoxControl parentControl)
        {
            _blackBackground = new SolidColorBrush(Colors.Black);
            _blueBackground = new SolidColorBrush(Colors.LightBlue);
            _parentControl = parentControl;
            this.InitializeComponent();
            _loaded = true;
            // One blink thread per cell: it checks _stopTimer, ticks through TimerElapsed, then
            // sleeps 500 ms, so after Dispose it ends within about one interval. IsBackground
            // keeps it from holding the process open.
            new Thread(() => { while (!_stopTimer) { TimerElapsed(); Thread.Sleep(500); } }) { IsBackground = true }.Start();
        }

        private void OnMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
        {
            MouseClickData newClickedData = 
                new MouseClickData(DateTime.Now, mouseLeftButtonDown: true, mouseLeftButtonUp: false);

            // Recording the press lets the following release pass CheckSingleClick, which needs
            // the previous event to be a press.
            s_staticOldClickedData = newClickedData;
            _parentControl.SetLastControlClickt(this);

            e.Handled = true;
        }

        private void OnMouseLeftButtonUpEvent(object sender, MouseButtonEventArgs e)
        {
            DateTime time = DateTime.Now;
            MouseClickData newClickedData =
                new MouseClickData(time, mouseLeftButtonDown: false, mouseLeftButtonUp: true);

            Point relativeMousePosition = e.GetPosition(this);

            // Must run before CheckMarkSingleControl, which reads the count updated here.
            MeasureDoubleClickCount(time, newClickedData);

            // A double-click toggles marking of this cell and places the cursor to its right if it
            // ends up marked; otherwise a single click places the cursor on the side chosen by
            // position. IsMarked is read again after UnmarkAllCharacters, so the cursor move
            // depends on the state that call leaves.
            if (CheckMarkSingleControl(newClickedData))
            {
                this.IsMarked = !this.IsMarked;
                _parentControl.UnmarkAllCharacters();
                if (IsMarked)
                {
                    _parentControl.PlaceCursorAtRight(this);
                }
            }
            else if (CheckPlaceCursorAtLeft(newClickedData, relativeMousePosition))
            {
                _parentControl.UnmarkAllCharacters();
                _parentControl.PlaceCursorAtLeftOfControl(this);
            }
            else if (CheckPlaceCursorAtRight(newClickedData, relativeMousePosition))
            {
                _parentControl.UnmarkAllCharacters();
                _parentControl.PlaceCursorAtRightOfControl(this);
            }

            // Storing the release means a second release with no press between them fails the
            // single-click check.
            s_staticOldClickedData = newClickedData;
            e.Handled = true;
        }

        private static bool CheckMarkSingleControl(MouseClickData newClickedData)
        {
            // Needs two or more quick releases; a hit resets the count to 0, so a third quick
            // release only brings it to 1 and is not another double-click.
            if (s_staticMouseClickCount < 2)
            {
                return false;
            }

            s_staticMouseClickCount = 0;
            return true;
        }

        private bool CheckPlaceCursorAtRight(MouseClickData newClickedData, Point relativeMousePosition)
        {
            if (CheckSingleClick(newClickedData))
            {
                // X beyond a quarter of the width counts as the right side; for a cell 20 pixels
                // wide, X = 5 goes left and X = 6 goes right.
                return relativeMousePosition.X > (this.RenderSize.Width / 4);
            }
            return false;
        }

        private bool CheckPlaceCursorAtLeft(MouseClickData newClickedData, Point relativeMousePosition)
        {
            if (CheckSingleClick(newClickedData))
            {
                return relativeMousePosition.X <= (this.RenderSize.Width / 4);
            }
            return false;
        }

        private static bool CheckSingleClick(MouseClickData newClickedData)
        {
            // A release counts as a single click only when GetXLocationChange against the previous
            // event is below 3 and that event was a press or there is none.
            if (newClickedData.IsLeftButtonUp
                && newClickedData.GetXLocationChange(s_staticOldClickedData) < 3)
            {
                if (s_staticOldClickedData == null
                    || s_staticOldClickedData.IsLeftButtonDown)
                {
                    return true;
                }
            }
            return false;
        }

        private static void MeasureDoubleClickCount(DateTime time, MouseClickData newClickedData)
        {
            // Compares against the previous release from any cell: releases 150 ms apart raise the
            // count from 1 to 2, while a 250 ms gap resets it to 1.
            if ((newClickedData.Time - s_staticMouseUpTime).TotalMilliseconds < 200)
            {
                s_staticMouseClickCount++;
            }
            else
            {
                s_staticMouseClickCount = 1;
            }
            s_staticMouseUpTime = time;
        }

        private void TimerElapsed()
        {
            // Nothing happens unless IsBlinking is set, though the thread keeps looping.
            if (!IsBlinking)
            {
                return;
            }

            // Application.Current can be null when no WPF Application exists, so the tick is
            // skipped.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new ThreadStart(delegate
                {
                    // Toggles between black and none, but only turns black while the inner text
                    // box has focus, so an unfocused cell settles on no background within one
                    // tick.
                    this.CursorBackground = (this.CursorBackground == null && _textBox.IsFocused) ? _blackBackground : null;
                }));
            }
        }


        #region IDisposable Members

        public void Dispose()
        {
            // Only stops the blink thread; the loop sees the flag after its current sleep.
            _stopTimer = true;
        }

        #endregion

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the cursor cell, once constructed, passes text on; other cells keep their
            // Character.
            if(Character == null) { return; }
            if (!_loaded || !IsCursor) { return; }
            // Any marked text is removed first, so typing over a marking replaces it; each char
            // then becomes its own AddCharacter call, so "ab" gives "a" then "b". Clearing
            // Character afterward empties the cursor cell, and an event with empty text does
            // nothing.
            if (Character.Length > 0)
            { 
                _parentControl.RemoveAllMarkedCharacters();
                foreach (char c in Character)
                {
                    _parentControl.AddCharacter(this, new string(c, 1));
                }
                Character = "";
            }
        }

        private void OnKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Shift variants are tested before the plain keys because the plain Left, Right, Home
            // and End branches would otherwise also catch them.
            if (e.Key == Key.Left && ShiftIsDown())
            {
                _parentControl.MoveCursorToLeftWithShift();
            }
            else if (e.Key == Key.Right && ShiftIsDown())
            {
                _parentControl.MoveCursorToRigthWithShift();
            }
            else if (e.Key == Key.Left)
            {
                _parentControl.MoveCursorToLeft();
                _parentControl.UnmarkAllCharacters();
            }
            else if (e.Key == Key.Right)
            {
                _parentControl.MoveCursorToRight();
                _parentControl.UnmarkAllCharacters();
            }
            else if (e.Key == Key.Home && ShiftIsDown())
            {
                // Shift+Home and Shift+End mark first, then move the cursor, and leave the marking
                // in place.
                _parentControl.MarkAllCharactersToBeginning();
                _parentControl.MoveCursorToBeginning();
            }
            else if (e.Key == Key.End && ShiftIsDown())
            {
                _parentControl.MarkAllCharactersEnd();
                _parentControl.MoveCursorToEnd();
            }
            else if (e.Key == Key.Home)
            {
                _parentControl.MoveCursorToBeginning();
                _parentControl.UnmarkAllCharacters();
            }
            else if (e.Key == Key.End)
            {
                _parentControl.MoveCursorToEnd();
                _parentControl.UnmarkAllCharacters();

            }
            else if (e.Key == Key.Back)
            {
                // Backspace and Delete remove the marked characters if there are any; only when
                // nothing was marked do they remove the one character beside the cursor.
                bool removedMarked = _parentControl.RemoveAllMarkedCharacters();
                if (!removedMarked)
                {
                    _parentControl.RemoverCharacterAtLeftOfCursor();
                }
                _parentControl.UnmarkAllCharacters();
            }
            else if (e.Key == Key.Delete)
            {
                bool removedMarked = _parentControl.RemoveAllMarkedCharacters();
                if (!removedMarked)
                {
                    _parentControl.RemoverCharacterAtRightOfCursor();
                }
                _parentControl.UnmarkAllCharacters();
            }
            else if (e.Key == Key.Return)
            {
                // Enter and Tab go to the same parent method; keys outside these branches get no
                // handling here.
                _parentControl.OnEnterOrTabPressed();
            }
            else if (e.Key == Key.Tab)
            {

                _parentControl.OnEnterOrTabPressed();
            }
            Thread.Sleep(10);
        }

        private static bool ShiftIsDown()
        {
            // Reads the live keyboard state rather than the event's modifiers, and accepts either
            // Shift key.
            return (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
        }

        private void self_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void _textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateCursorVisibility(false);
        }

        private void UpdateCursorVisibility(bool enableFocus)
        {
            // Black only when this is the cursor cell and focus is gained; losing focus, or any
            // non-cursor cell, clears the background, which also drops any light blue marking.
            if (this.IsCursor && enableFocus)
            {
                Application.Current.Dispatcher.Invoke(new ThreadStart(delegate
                {
                    this.CursorBackground = _blackBackground;
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new ThreadStart(delegate
                {
                    this.CursorBackground = null;
                }));
            }
        }
    }
}
