/*
 * Keeps compendium pages in one static list, sorted by Order, for callers to read through Pages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RuneheimCore
{
    public static class RhCompendium
    {
        public class Page
        {
            public string Title;
            public int Order = 100;
            public Func<bool> Available;
            public Action<RectTransform> Build;
            public Action Refresh;
            public Action Hide;
        }

        private static readonly List<Page> pages = new List<Page>();
        public static IReadOnlyList<Page> Pages => pages;

        public static Page Register(Page page)
        {
            // A page whose Title is already registered replaces the old one. List.Sort is not
            // stable, so pages with equal Order may come out in any order.
            pages.RemoveAll(p => p.Title == page.Title);
            pages.Add(page);
            pages.Sort((a, b) => a.Order.CompareTo(b.Order));
            return page;
        }
    }
}
