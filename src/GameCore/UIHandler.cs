/*
 * Finds views in the scene by type or name and keeps the shown pages as a stack. ShowPage moves a
 * page to the top and ShowLastPage pops it, and each refreshes whichever page ends up shown. All
 * dialogs go to the scene's DialogView.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Pages by class with a back stack, controls by name, and the dialog.
    /// </summary>
    public class UIHandler
    {
        private List<View> pages = new List<View>();

        public T ShowPage<T>() where T : View
        {
            T page = FindView<T>(null);
            View last = pages.Count > 0 ? pages[pages.Count - 1] : null;
            // Only a full-screen page hides the one below, and a page that is not full screen
            // leaves it visible.
            if (last != null && last != page && page.FullScreen)
            {
                last.gameObject.SetActive(false);
            }
            // Removing the page first keeps each page in the stack once, so showing a page already
            // there moves it to the top.
            pages.Remove(page);
            pages.Add(page);
            page.gameObject.SetActive(true);
            page.RefreshView();
            return page;
        }

        public void ShowLastPage()
        {
            // On an empty stack nothing happens; otherwise the top page is hidden and dropped, and
            // the one below is shown and refreshed.
            if (pages.Count == 0)
            {
                return;
            }
            pages[pages.Count - 1].gameObject.SetActive(false);
            pages.RemoveAt(pages.Count - 1);
            if (pages.Count > 0)
            {
                View page = pages[pages.Count - 1];
                page.gameObject.SetActive(true);
                page.RefreshView();
            }
        }

        public ControlInfo GetControlInfo(string name)
        {
            ControlInfo info = new ControlInfo();
            info.view = FindView<View>(name);
            return info;
        }

        public void ShowDialog(DialogStyle style, string title, int contentId)
        {
            ShowDialog(style, title, Localization.Get(contentId), null, true, string.Empty);
        }

        public void ShowDialog(DialogStyle style, string title, string content, Action<string> callback, bool flag, string extra)
        {
            // The flag and extra arguments are not used.
            FindView<DialogView>(null).Show(style, title, content, callback);
        }

        private static T FindView<T>(string name) where T : View
        {
            // Inactive views are found too; the first of the type, or the first with that object
            // name, is returned, and a missing one throws.
            foreach (T view in Resources.FindObjectsOfTypeAll<T>())
            {
                if (name == null || view.gameObject.name == name)
                {
                    return view;
                }
            }
            throw new Exception("[UIHandler] no view " + (name ?? typeof(T).Name) + " in the scene");
        }
    }
}
