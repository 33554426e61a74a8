/*
 * Wraps a SecureString and runs text operations on it: conversion to string, equality, substring
 * and prefix search, and appending. Each operation copies the characters into a char array through
 * LanraTro.SecureTextBoxHelper.GetCharArrayOfSecureString and passes that array to ClearArray in a
 * finally block, so the clear runs on every exit path. An instance either builds its own
 * SecureString from a character sequence or wraps one the caller supplies. After Dispose the inner
 * field is null, so the members that read it can no longer be used.
 */
namespace Help
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;

    public class ApmSecureString : IDisposable
    {
        /// <summary>
        /// Fixed at construction. Only instances created with true may be turned into a plain
        /// string; ToString throws SecurityException for the others.
        /// </summary>
        private readonly bool _isPlainStringEncrypted;

        /// <summary>
        /// True only when the first constructor built the SecureString. Dispose uses it to decide
        /// whether the wrapped instance is disposed here.
        /// </summary>
        private readonly bool _ownsSecureString;

        private SecureString _secureString;

        /// <summary>
        /// Appends plainString one char at a time to a new SecureString that this instance owns, so
        /// Dispose will dispose it. An empty sequence gives an empty SecureString.
        /// </summary>
        public ApmSecureString(IEnumerable<char> plainString, bool isPlainStringEncrypted)
        {
            _secureString = new SecureString();
            foreach (var c in plainString)
            {
                _secureString.AppendChar(c);
            }
            _isPlainStringEncrypted = isPlainStringEncrypted;
            _ownsSecureString = true;
        }

        /// <summary>
        /// Keeps the caller's SecureString as is, and _ownsSecureString stays false, so Dispose
        /// leaves it to the caller. If that SecureString is read-only, Append fails, because
        /// AppendChar rejects read-only instances.
        /// </summary>
        public ApmSecureString(SecureString secureString, bool isPlainStringEncrypted)
        {
            _secureString = secureString;
            _isPlainStringEncrypted = isPlainStringEncrypted;
        }

        public SecureString SecureString
        {
            get
            {
                return _secureString;
            }
        }

        /// <summary>
        /// Declared with new, so it hides Object.ToString rather than overriding it. A call through
        /// an object-typed reference skips this check.
        /// </summary>
        public new string ToString()
        {
            if (!_isPlainStringEncrypted)
            {
                throw new SecurityException("Call ToString on unencrypted ApmSecureString");
            }
            return new string(LanraTro.SecureTextBoxHelper.GetCharArrayOfSecureString(_secureString));
        }

        /// <summary>
        /// Can be called twice: the second call finds the field already null and does nothing more.
        /// </summary>
        public void Dispose()
        {
            if (_ownsSecureString && _secureString != null)
            {
                _secureString.Dispose();
            }
            _secureString = null;
        }

        public string ToDisplayString()
        {
            return ToString();
        }

        /// <summary>
        /// Reads only Length, so no characters are copied out.
        /// </summary>
        public bool IsEmpty()
        {
            return _secureString.Length == 0;
        }

        /// <summary>
        /// An overload, not an override of Object.Equals. It compares both texts char by char with
        /// SequenceEqual, so case matters. A null other throws when other.SecureString is read, and
        /// the finally block still runs.
        /// </summary>
        public bool Equals(ApmSecureString other)
        {
            // Both arrays start empty, so ClearArray always gets a non-null array, even if
            // extraction throws.
            char[] secureStringArr = new char[0];
            char[] otherStringArr = new char[0];
            try
            {
                secureStringArr = LanraTro.SecureTextBoxHelper.GetCharArrayOfSecureString(SecureString);
                otherStringArr = LanraTro.SecureTextBoxHelper.GetCharArrayOfSecureString(other.SecureString);
                return secureStringArr.SequenceEqual(otherStringArr);
            }
            finally
            {
                LanraTro.SecureTextBoxHelper.ClearArray(secureStringArr);
                LanraTro.SecureTextBoxHelper.ClearArray(otherStringArr);
            }
        }

        public bool ContainsIgnoreCase(string otherString)
        {
            return Contains(otherString, true);
        }

        /// <summary>
        /// An empty search string returns true, and one longer than the stored text returns false.
        /// Otherwise each start position i is tried, with both sides passed through char.ToUpper
        /// when ignoreCase is set. Example: text "abc", search "BC", ignoreCase true: at i=0 'A'
        /// differs from 'B'; at i=1 'B' matches, then at index 1 'C' equals 'C' and is the last
        /// index, so the result is true.
        /// </summary>
        public bool Contains(string searchString, bool ignoreCase = false)
        {
            if (searchString.Length == 0)
            {
                return true;
            }

            SecureString secureString = SecureString;
            if (secureString.Length < searchString.Length)
            {
                return false;
            }
            char[] secureStringArr = new char[0];
            try
            {
                secureStringArr = LanraTro.SecureTextBoxHelper.GetCharArrayOfSecureString(secureString);
                // The last start position is length minus search length. For "abc" and "bc" that
                // is 1, so the index i + matchStringindex never passes the array end.
                for (int i = 0; i <= secureStringArr.Length - searchString.Length; i++)
                {
                    // Every pass of this loop compares the same pair: position i against
                    // searchString[0]. The break after a match attempt leaves the loop, so the
                    // next start position is tried.
                    for (int tempStringindex = 0; tempStringindex < searchString.Length; tempStringindex++)
                    {
                        char tempSecureString = ignoreCase ? char.ToUpper(secureStringArr[i]) : secureStringArr[i];
                        char tempSearchString = ignoreCase ? char.ToUpper(searchString[0]) : searchString[0];
                        if (tempSecureString == tempSearchString)
                        {
                            // If the search string has only one character, return true.
                            if (searchString.Length == 1)
                            {
                                return true;
                            }

                            // Checks the rest of the search string from index 1. Returning inside
                            // the loop on the last index is the only way to report a multi-char
                            // match.
                            for (int matchStringindex = 1; matchStringindex < searchString.Length; matchStringindex++)
                            {
                                char tempSecureString2 = ignoreCase ? char.ToUpper(secureStringArr[i + matchStringindex]) : secureStringArr[i + matchStringindex];
                                char tempSearchString2 = ignoreCase ? char.ToUpper(searchString[matchStringindex]) : searchString[matchStringindex];
                                if (tempSecureString2 != tempSearchString2)
                                {
                                    break;
                                }
                                if (matchStringindex == searchString.Length - 1)
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                LanraTro.SecureTextBoxHelper.ClearArray(secureStringArr);
            }
            return false;
        }

        /// <summary>
        /// Unlike Contains, ignoreCase has no default here. Example: text "Secret", search "se",
        /// ignoreCase true: 'S' equals 'S' and 'E' equals 'E', so the result is true.
        /// </summary>
        public bool StartsWith(string searchString, bool ignoreCase)
        {
            if (searchString.Length == 0)
            {
                return true;
            }

            SecureString secureString = SecureString;
            // This length check keeps the index loop within the extracted array.
            if (secureString.Length < searchString.Length)
            {
                return false;
            }
            char[] secureStringArr = new char[0];
            try
            {
                secureStringArr = LanraTro.SecureTextBoxHelper.GetCharArrayOfSecureString(secureString);
                // Each position is overwritten with 'x' once it has been read. The first mismatch
                // returns false, and the finally block still clears the array.
                for (int index = 0; index < searchString.Length; index++)
                {
                    char tempSecureString = ignoreCase ? char.ToUpper(secureStringArr[index]) : secureStringArr[index];
                    // Clear array at the place of the current char
                    secureStringArr[index] = 'x';
                    char tempSearchString = ignoreCase ? char.ToUpper(searchString[index]) : searchString[index];
                    if (tempSecureString != tempSearchString)
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                LanraTro.SecureTextBoxHelper.ClearArray(secureStringArr);
            }
        }

        /// <summary>
        /// A null argument, or one already disposed (null SecureString), is ignored. All of name's
        /// chars are copied out before any is appended, so appending an instance to itself doubles
        /// its text instead of looping.
        /// </summary>
        public void Append(ApmSecureString name)
        {
            if (name == null || name.SecureString == null)
            {
                return;
            }
            char[] secureStringArr = new char[0];
            try
            {
                // Take the chars of the other string out
                secureStringArr = LanraTro.SecureTextBoxHelper.GetCharArrayOfSecureString(name.SecureString);
                // Each slot is overwritten with 'x' right after its char is taken and before that
                // char is appended.
                for (int i = 0; i < secureStringArr.Length; i++)
                {
                    char currentChar = secureStringArr[i];
                    // Clear array
                    secureStringArr[i] = 'x';
                    // Take char from a real array
                    _secureString.AppendChar(currentChar);
                }
            }
            finally
            {
                // Clear array
                LanraTro.SecureTextBoxHelper.ClearArray(secureStringArr);
            }
        }

        /// <summary>
        /// Also declared with new. It returns the wrapped SecureString's own hash code and throws
        /// once Dispose has nulled the field.
        /// </summary>
        public new int GetHashCode()
        {
            return _secureString.GetHashCode();
        }
    }
}
