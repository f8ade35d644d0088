/*
 * Keeps a process-wide list of shortcut bindings and dispatches a key press to the first binding
 * whose key and modifiers match and whose scope is either the main window or the selected page's
 * content type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace AnalyseTool.Services
{
    public static class KeyBindingHelper
    {
        public static List<KeyBinding> KeyBindings { get; private set; } = [];
        public static void AddKeyBinding(KeyBinding key)
        {
            KeyBindings.Add(key);
        }

        public static void RemoveKeyBinding(KeyBinding key)
        {
            // KeyBinding does not override Equals, so removal only matches the same instance that
            // was added.
            KeyBindings.Remove(key);
        }

        internal static void RunKeyBinding(Key key, ModifierKeys modifierKeys)
        {
            // When no page is selected, curPage is null, so only bindings scoped to MainWindow or
            // with a null PageProviderType match.
            var curPage = PagesHost.GetSelected()?.PageContent.GetType();
            // Find returns the earliest-added match. No match, or a null Action, does nothing.
            KeyBindings.Find(k => k.Key == key && k.ModifierKeys == modifierKeys &&
                                   (k.PageProviderType == typeof(MainWindow) || k.PageProviderType == curPage))?.Action?.Invoke();
        }
    }

    public class KeyBinding
    {
        public KeyBinding(string name, string category, Type pageProviderType, Key key, ModifierKeys modifierKeys, Action action)
        {
            Name = name;
            KeyBindingId = Guid.NewGuid().GetHashCode();
            Category = category;
            Key = key;
            ModifierKeys = modifierKeys;
            Action = action;
            PageProviderType = pageProviderType;
        }

        public string Name { get; set; }

        public int KeyBindingId { get; private set; }

        public string Category { get; set; }

        public Key Key { get; set; }

        public ModifierKeys ModifierKeys { get; set; }

        public Action Action { get; set; }

        public Type PageProviderType { get; set; }
    }
}
