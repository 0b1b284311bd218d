/*
 * Splits a list of items into pages of numRows × numColumns entries for a button grid and, when a
 * filter callback is given, narrows the list by the user's filter text. The constructor computes
 * the page count and the first page. Next and Back move ItemOffset by one page size, and the
 * ItemOffset setter rebuilds PagedItems and CurrentPage through CreatePagedItems. Filter edits go
 * through mFilterDelayer to FilterTextBoxChangedDelayed, which rebuilds mFilteredItems, recomputes
 * TotalPages, returns to the first page and asks the command factory to re-evaluate which commands
 * can run.
 */
using ToolControlOperations;
using ToolControlSystem.Enums;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;

namespace ToolControlGUI.Shared.SelectorButtons
{
    public class PagedButtonGridVM<T> : NotifyPropertyChangedBase
    {
        private string mFilterText;
        private readonly Delayer mFilterDelayer;
        private readonly IDisplayManagerInfo mInfo;

        public PagedButtonGridVM(List<T> items,
            int numRows,
            int numColumns,
            IDisplayManagerInfo info,
            Func<T, string, bool> filterCallback = null)
        {
            mInfo = info;
            mItems = items;
            NumButtonRows = numRows;
            NumButtonCols = numColumns;
            // Page size: a 3×4 grid holds 12 items per page.
            mMaxNumItemsOnPage = numRows * numColumns;
            mTotalNumberItems = items.Count;
            mFilterCallback = filterCallback;
            // Both flags are fixed at construction. Paging controls appear only if the unfiltered
            // list overflows one page, and filter controls only if a callback was supplied.
            ShowPageControls = mTotalNumberItems > mMaxNumItemsOnPage;
            ShowFilterControls = mFilterCallback != null;

            CalculateTotalPages(mTotalNumberItems);
            
            mFilterDelayer = new Delayer(FilterTextBoxChangedDelayed, 1000);
            
            CreatePagedItems();
            
            NextCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PagedButtonGridVM_NextPageCommand)
            {
                CanExecuteDelegate = x => NextCommandCanExecute(),
                ExecuteDelegate = x => NextCommandExecute()
            };
            
            BackCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PagedButtonGridVM_BackPageCommand)
            {
                CanExecuteDelegate = x => BackCommandCanExecute(),
                ExecuteDelegate = x => BackCommandExecute()
            };
        }

        public int NumButtonRows { get; }

        public int NumButtonCols { get; }
        public bool ShowPageControls { get; }

        public bool ShowFilterControls { get; }

        public string FilterText
        {
            get => mFilterText;

            set
            {
                if (mFilterText != value)
                {
                    mFilterText = value;
                    // Only a real change requests the delayed refilter, so setting the same text
                    // again does nothing.
                    mFilterDelayer.RequestAction();
                    OnPropertyChanged(nameof(FilterText));
                }
            }
        }

        public bool IsFiltered => !string.IsNullOrWhiteSpace(mFilterText);

        private void FilterTextBoxChangedDelayed()
        {
            var trimmedFilter = FilterText.Trim();
            if (string.IsNullOrWhiteSpace(trimmedFilter))
            {
                mFilteredItems?.Clear();
                CalculateTotalPages(mTotalNumberItems);
            }
            else
            {
                // Each item is tested with the trimmed text, so leading or trailing spaces do not
                // affect matching.
                mFilteredItems =  mItems
                    .Where(i => mFilterCallback(i, trimmedFilter))
                    .ToList();
                CalculateTotalPages(mFilteredItems.Count);
            }

            // This returns to the first page. Setting a changed ItemOffset already rebuilds the
            // page, so CreatePagedItems is called directly only when the offset is already 0,
            // which avoids a second rebuild.
            if (ItemOffset != 0)
            {
                //this causes create paged items to run
                ItemOffset = 0;
            }
            else
            {
                CreatePagedItems();
            }
            // Next and Back depend on TotalPages and CurrentPage, which have just changed, so
            // their CanExecute state is refreshed.
            mInfo.CommandFactory.RefreshCommandCanExecute();
        }

        public int TotalPages
        {
            get => mTotalPages;

            set
            {
                mTotalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        public int CurrentPage
        {
            get => mCurrentPage;

            set
            {
                mCurrentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public int ItemOffset
        {
            get => mItemOffset;
            set
            {
                if (mItemOffset != value)
                {
                    // Negative offsets are clamped to 0; for example, Back from offset 12 with a
                    // page size of 12 gives 0.
                    mItemOffset = Math.Max(0,value);
                    CreatePagedItems();
                    OnPropertyChanged(nameof(ItemOffset));
                }
            }
        }

        public List<T> PagedItems
        {
            get => mPagedItems;

            set
            {
                mPagedItems = value;
                OnPropertyChanged(nameof(PagedItems));
            }
        }

        #region Commands

        public ICommand NextCommand { get; }
        private bool NextCommandCanExecute()
        {
            // With 30 items and 12 per page, TotalPages is 3, so Next is available on pages 1 and
            // 2 only.
            return CurrentPage < TotalPages;
        }

        private void NextCommandExecute()
        {
            ItemOffset += mMaxNumItemsOnPage;
        }

        public ICommand BackCommand { get; }

        private bool BackCommandCanExecute()
        {
            return CurrentPage > 1;
        }

        private void BackCommandExecute()
        {
            ItemOffset -= mMaxNumItemsOnPage;
        }
        #endregion

        private void CreatePagedItems()
        {

            // The filtered list is used only while the text is non-blank and a filtered list
            // exists; otherwise the full list is paged.
            var itemsToPage = IsFiltered && mFilteredItems != null ? mFilteredItems : mItems;


            // A list that fits on one page is shown whole and forced to page 1, whatever
            // ItemOffset is.
            if (itemsToPage.Count <= mMaxNumItemsOnPage)
            {
                PagedItems = itemsToPage;
                CurrentPage = 1;
                return;
            }
            
            // For example, 30 items at offset 24 with a page size of 12 give the last 6 items and
            // CurrentPage 24/12+1 = 3.
            PagedItems = itemsToPage.Skip(ItemOffset).Take(mMaxNumItemsOnPage).ToList();
            CurrentPage = (ItemOffset / mMaxNumItemsOnPage) + 1;
        }

        private void CalculateTotalPages(int numberDisplayedItems)
        {
            // This rounds up so a partial last page counts; 0 items gives 0 pages.
            TotalPages = (int) Math.Ceiling((double) numberDisplayedItems / mMaxNumItemsOnPage);
        }

        #region Fields

        private int mTotalPages;

        private int mCurrentPage;

        private int mItemOffset;

        private List<T> mPagedItems;

        private readonly List<T> mItems;
        private List<T> mFilteredItems;

        private readonly int mTotalNumberItems;

        private readonly int mMaxNumItemsOnPage;

        private readonly Func<T, string, bool> mFilterCallback;

        #endregion

    }
}
