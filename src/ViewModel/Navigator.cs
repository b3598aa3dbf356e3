/*
 * Keeps a back and forward history of page states, shared through the one instance returned by
 * Get. The history is a list with a cursor at the current entry. Add appends after the cursor and
 * drops any forward entries, Previous and Next move the cursor, and the skipping variants jump
 * over pages a caller rejects. After each move an observer, if one is set, is told whether back
 * and forward are possible. Adds can be suppressed once with CanChangePageStates or over a nested
 * span with PushBlockAdds and PopBlockAdds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using SyviZa.Interfaces;

namespace SyviZa.ViewModel
{
    public struct PageState
    {
        public Page page;
        public Session session;
        public int tabIndex;

        /// <summary>
        /// Two states with null pages are equal unless o carries a session whose DisplayIndex
        /// differs from this one's, and tabIndex is not compared then. With pages on both sides,
        /// pages and tabIndex must match, and sessions are compared by DisplayIndex only when o has
        /// one. Passing anything other than a PageState throws on the cast.
        /// </summary>
        public override bool Equals(object o)
        {
            PageState obj = (PageState)o;
            bool areEqual = true;
            if (page == null && obj.page != null || page != null && obj.page == null)
            {
                areEqual = false;
            }
            else if (page == null && obj.page == null)
            {
                if (obj.session != null)
                {
                    areEqual = (session != null && session.DisplayIndex == obj.session.DisplayIndex);
                }
            }
            else
            {
                if (obj.session != null)
                {
                    areEqual = page.Equals(obj.page) && (session != null && session.DisplayIndex == obj.session.DisplayIndex) && tabIndex == obj.tabIndex;
                }
                else
                {
                    areEqual = page.Equals(obj.page) && tabIndex == obj.tabIndex;
                }
            }
            return areEqual;
        }

        public static bool operator ==(PageState p1, PageState p2)
        {
            return p1.Equals(p2);
        }

        public static bool operator !=(PageState p1, PageState p2)
        {
            return !p1.Equals(p2);
        }

        /// <summary>
        /// Combines the page hash, the hash of the session's DisplayIndex and tabIndex with XOR,
        /// using 0 for a missing page or session.
        /// </summary>
        public override int GetHashCode()
        {
            return (page?.GetHashCode() ?? 0) ^ (session?.DisplayIndex.GetHashCode() ?? 0) ^ tabIndex;
        }
    }

    public class Navigator
    {
        private static Navigator _instance = null;
        List<PageState> _PageStates = new List<PageState>();

        int _currentPageStatesIndex;
        bool _canChangePageStates = true;
        int _blockAddsCount;

        INavigatorObserver _navigatorObserver;

        /// <summary>
        /// Snapshot taken by SaveState; null means there is nothing to restore.
        /// </summary>
        private List<PageState> _savedPageStates = null;
        private int _savedPageStatesIndex = -1;

        private Navigator()
        {
            _currentPageStatesIndex = -1;
            _navigatorObserver = null;
            AllowAddingPage = false;
        }

        public static Navigator Get()
        {
            _instance = (_instance == null ? new Navigator() : _instance);
            return _instance;
        }
        
        /// <summary>
        /// Copies the list, so later Add or RemoveSession calls leave the snapshot untouched.
        /// </summary>
        public void SaveState()
        {
            _savedPageStates = new List<PageState>(_PageStates);
            _savedPageStatesIndex = _currentPageStatesIndex;
        }

        /// <summary>
        /// Restores at most once per save, since the snapshot is cleared afterwards.
        /// </summary>
        public void RestoreState()
        {
            if (_savedPageStates != null)
            {
                _PageStates = _savedPageStates;
                _currentPageStatesIndex = _savedPageStatesIndex;
                _savedPageStates = null;
                _SetNavigationButtonsEnabled();
            }
        }

        public int getCurrentPageStatesIndex()
        {
            return _currentPageStatesIndex;
        }

        public void SetNavigatorObserver(INavigatorObserver navigatorObserver)
        {
            _navigatorObserver = navigatorObserver;
        }

        public void CanChangePageStates(bool canChangePageStates)
        {
            _canChangePageStates = canChangePageStates;
        }

        public bool AllowAddingPage { get; set; }

        /// <summary>
        /// A counter rather than a flag, so nested Push and Pop pairs block adds until the
        /// outermost Pop; Pop never takes it below zero.
        /// </summary>
        public bool BlockAdds
        {
            get
            {
                return _blockAddsCount > 0;
            }
        }

        public void PushBlockAdds()
        {
            _blockAddsCount++;
        }

        public void PopBlockAdds()
        {
            if (_blockAddsCount > 0)
            {
                _blockAddsCount--;
            }
        }

        /// <summary>
        /// Null pages and blocked adds are ignored without updating the buttons. When
        /// CanChangePageStates(false) was called, this one add is skipped and adding is turned back
        /// on.
        /// </summary>
        public void Add(Page page, Session session, int tabIndex = -1)
        {

            if (page == null)
            {
                return;
            }

            PageState pageState;
            pageState.page = page;
            pageState.session = session;
            pageState.tabIndex = tabIndex; 

            if (_blockAddsCount > 0)
            {
                return;
            }
            if (_canChangePageStates)
            {
                // A state equal to the current entry is not added again. Otherwise forward history
                // is cut: with A, B, C and the cursor on A, adding D gives A, D with the cursor on
                // D.
                if (0 == _PageStates.Count ||
                    _PageStates[_currentPageStatesIndex] != pageState)
                {
                    if (_currentPageStatesIndex < _PageStates.Count - 1)
                    {
                        _PageStates.RemoveRange(_currentPageStatesIndex + 1, _PageStates.Count - 1 - _currentPageStatesIndex);
                    }
                    _PageStates.Add(pageState);
                    _currentPageStatesIndex++;
                }
            }
            else
            {
                _canChangePageStates = true;
            }

            _SetNavigationButtonsEnabled();
        }

        /// <summary>
        /// Removes every entry of the session and merges neighbours that became equal, keeping the
        /// cursor within the list.
        /// </summary>
        public void RemoveSession(Session session)
        {
            // When forward entries exist, the current entry is removed with them and the cursor
            // moves to the new last entry: with A, B, C and the cursor on B, only A remains.
            if (_currentPageStatesIndex < _PageStates.Count - 1)
            {
                _PageStates.RemoveRange(_currentPageStatesIndex, _PageStates.Count - _currentPageStatesIndex);
                _currentPageStatesIndex = _PageStates.Count - 1;
            }

            for (int i = _PageStates.Count - 1; i >= 0; i--)
            {
                if (_PageStates[i].session == session)
                {
                    _PageStates.RemoveAt(i);
                    if (_currentPageStatesIndex >= _PageStates.Count)
                        _currentPageStatesIndex = _PageStates.Count - 1;
                }
            }

            // With A(s1), B(s2), A(s1), removing s2 leaves A, A, and this pass merges them into a
            // single A.
            for (int i = 0; i < _PageStates.Count - 1; )
            {
                if (_PageStates[i] == _PageStates[i + 1])
                {
                    _PageStates.RemoveAt(i + 1);
                    if (_currentPageStatesIndex >= _PageStates.Count)
                        _currentPageStatesIndex = _PageStates.Count - 1;
                }
                else i++;
            }

            _SetNavigationButtonsEnabled();
        }

        public void Clear()
        {
            _PageStates.Clear();
            _currentPageStatesIndex = -1;
            _SetNavigationButtonsEnabled();
        }

        /// <summary>
        /// Stays on the first entry when already there, then returns the entry under the cursor.
        /// </summary>
        public PageState Previous()
        {
            if (_currentPageStatesIndex > 0)
            {
                _currentPageStatesIndex--;
            }
            _SetNavigationButtonsEnabled();
            return _PageStates[_currentPageStatesIndex];
        }

        public PageState Next()
        {
            if (_currentPageStatesIndex < _PageStates.Count - 1)
            {
                _currentPageStatesIndex++;
            }
            _SetNavigationButtonsEnabled();
            return _PageStates[_currentPageStatesIndex];
        }

        /// <summary>
        /// Back is possible when the cursor is past the first entry, and forward is possible when
        /// entries follow it.
        /// </summary>
        private void _SetNavigationButtonsEnabled()
        {
            if (_navigatorObserver != null)
            {
                _navigatorObserver.EnableBackwardNav(_currentPageStatesIndex > 0);
                _navigatorObserver.EnableForwardNav(_currentPageStatesIndex < _PageStates.Count - 1);
            }
        }

        public PageState? PeekPrevious()
        {
            if (_currentPageStatesIndex > 0)
            {
                return _PageStates[_currentPageStatesIndex - 1];
            }

            return null;
        }

        public PageState? PeekNext()
        {
            if (_currentPageStatesIndex < _PageStates.Count - 1)
            {
                return _PageStates[_currentPageStatesIndex + 1];
            }

            return null;
        }

        /// <summary>
        /// Finds the nearest earlier entry whose page is not rejected and which differs from the
        /// current one, without moving the cursor, and returns null if none qualifies. On an empty
        /// history the current state is a default with a null page.
        /// </summary>
        public PageState? PeekPreviousSkipping(Func<Page, bool> shouldSkip)
        {
            PageState currentState = _currentPageStatesIndex < 0 ? default(PageState) : _PageStates[_currentPageStatesIndex];

            for (int i = _currentPageStatesIndex - 1; i >= 0; i--)
            {
                if (!shouldSkip(_PageStates[i].page) && _PageStates[i] != currentState)
                {
                    return _PageStates[i];
                }
            }

            return null;
        }

        public PageState? PeekNextSkipping(Func<Page, bool> shouldSkip)
        {
            PageState currentState = _currentPageStatesIndex < 0 ? default(PageState) : _PageStates[_currentPageStatesIndex];

            for (int i = _currentPageStatesIndex + 1; i < _PageStates.Count; i++)
            {
                if (!shouldSkip(_PageStates[i].page) && _PageStates[i] != currentState)
                {
                    return _PageStates[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Moves back until an entry passes the same test as PeekPreviousSkipping. If none does,
        /// the cursor ends on the first entry and that entry is returned even if rejected.
        /// </summary>
        public PageState PreviousSkipping(Func<Page, bool> shouldSkip)
        {
            PageState currentState = _PageStates[_currentPageStatesIndex];
            while (_currentPageStatesIndex > 0)
            {
                _currentPageStatesIndex--;
                if (!shouldSkip(_PageStates[_currentPageStatesIndex].page) && _PageStates[_currentPageStatesIndex] != currentState)
                {
                    break;
                }
            }

            _SetNavigationButtonsEnabled();
            return _PageStates[_currentPageStatesIndex];
        }

        /// <summary>
        /// Same as PreviousSkipping but moving forward; with no match the cursor ends on the last
        /// entry.
        /// </summary>
        public PageState NextSkipping(Func<Page, bool> shouldSkip)
        {
            PageState currentState = _PageStates[_currentPageStatesIndex];
            while (_currentPageStatesIndex < _PageStates.Count - 1)
            {
                _currentPageStatesIndex++;
                if (!shouldSkip(_PageStates[_currentPageStatesIndex].page) && _PageStates[_currentPageStatesIndex] != currentState)
                {
                    break;
                }
            }

            _SetNavigationButtonsEnabled();
            return _PageStates[_currentPageStatesIndex];
        }

        public void RefreshNavigationButtons()
        {
            _SetNavigationButtonsEnabled();
        }

        public bool IsEmpty()
        {
            return _PageStates.Count <= 0;
        }
    }
}
