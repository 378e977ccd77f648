/*
 * Contract for moving between PageName pages through a readable backstack, for opening the app's
 * settings, and for closing the app.
 */
using System.Collections.Generic;
using Miretra.Models.Enums;

namespace Miretra.IAdapters
{
    public interface INavigationAdapter
    {
        IList<PageName> Backstack { get; }

        void Navigate(PageName page);

        void GoBack();

        void PopTopFromBackstack();

        void ClearBackStack();

        void NavigateToAppSettings();

        void CloseApplication();
    }
}
