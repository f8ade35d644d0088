/*
 * Gives WPF elements attached Text, Content, Header, Prefix and Suffix strings that are written
 * into the element's own text only while it is shown in a designer. Setting any of the five runs
 * one change handler, which does nothing at run time. Otherwise it builds prefix + base + suffix,
 * where the base is the attached value of the matching kind or, if that is unset, the element's
 * current string. The target is picked by element type: TextBlock, HeaderedContentControl together
 * with ContentControl, AccessText, and otherwise any writable Text, Content or Header property
 * found by reflection.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace AnalyseTool.Languages
{
    public static class DesignLocAssist
    {
        /// <summary>
        /// Base text for a TextBlock, an AccessText or a reflected Text property; while it is null
        /// the element's current text is used as the base.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(DesignLocAssist),
            new PropertyMetadata(null, OnDesignPropChanged));

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.RegisterAttached("Content", typeof(string), typeof(DesignLocAssist),
            new PropertyMetadata(null, OnDesignPropChanged));

        public static readonly DependencyProperty PrefixProperty =
            DependencyProperty.RegisterAttached("Prefix", typeof(string), typeof(DesignLocAssist),
            new PropertyMetadata(null, OnDesignPropChanged));

        public static readonly DependencyProperty SuffixProperty =
            DependencyProperty.RegisterAttached("Suffix", typeof(string), typeof(DesignLocAssist),
            new PropertyMetadata(null, OnDesignPropChanged));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.RegisterAttached("Header", typeof(string), typeof(DesignLocAssist),
            new PropertyMetadata(null, OnDesignPropChanged));

        public static void SetText(DependencyObject element, string value) { element.SetValue(TextProperty, value); }
        public static string GetText(DependencyObject element) { return (string)element.GetValue(TextProperty); }

        public static void SetContent(DependencyObject element, string value) { element.SetValue(ContentProperty, value); }
        public static string GetContent(DependencyObject element) { return (string)element.GetValue(ContentProperty); }

        public static void SetPrefix(DependencyObject element, string value) { element.SetValue(PrefixProperty, value); }
        public static string GetPrefix(DependencyObject element) { return (string)element.GetValue(PrefixProperty); }

        public static void SetSuffix(DependencyObject element, string value) { element.SetValue(SuffixProperty, value); }
        public static string GetSuffix(DependencyObject element) { return (string)element.GetValue(SuffixProperty); }
        public static void SetHeader(DependencyObject d, string value) => d.SetValue(HeaderProperty, value);
        public static string GetHeader(DependencyObject d) => (string)d.GetValue(HeaderProperty);


        /// <summary>
        /// All five attached properties share this handler, so changing Prefix alone re-renders the
        /// element with the current Text, Content or Header. Example: Prefix "* " and Text "Name"
        /// on a TextBlock give "* Name"; with Text unset, the TextBlock's existing Text is used as
        /// the base.
        /// </summary>
        static void OnDesignPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!IsDesignMode(d))
                return;

            var prefix = GetPrefix(d) ?? string.Empty;
            var suffix = GetSuffix(d) ?? string.Empty;

            // Build text based
            if (d is TextBlock tb)
            {
                var baseText = GetText(d) ?? tb.Text ?? string.Empty;
                tb.Text = prefix + baseText + suffix;
                return;
            }

            if (d is HeaderedContentControl hcc)
            {
                var baseHeader = GetHeader(d) ?? hcc.Header as string ?? string.Empty;
                // No return here. HeaderedContentControl derives from ContentControl, so the next
                // branch also wraps its Content when that is text.
                hcc.Header = prefix + baseHeader + suffix;


            }

            if (d is ContentControl cc)
            {
                // Content that is an element, such as a panel, is kept as it is.
                if (GetContent(d) == null && cc.Content != null && !(cc.Content is string))
                    return;
                // Attached Content wins over the control's own content. A non-string Content with
                // no attached value has already returned above, so here the content is a string or
                // null.
                var baseContent = GetContent(d) ?? cc.Content as string ?? string.Empty;
                cc.Content = prefix + baseContent + suffix;
                return;
            }

            if (d is AccessText at)
            {
                var baseText = GetText(d) ?? at.Text ?? string.Empty;
                at.Text = prefix + baseText + suffix;
                return;
            }

            // Generic: try Text property
            var textProp = d.GetType().GetProperty("Text");
            // Reached only for elements of none of the types above. A Text property of any type is
            // matched by name, and a current value that is not a string counts as empty.
            if (textProp != null && textProp.CanWrite)
            {
                var baseText = GetText(d) ?? textProp.GetValue(d) as string ?? string.Empty;
                textProp.SetValue(d, prefix + baseText + suffix);
                return;
            }

            // Generic: try Content property
            var contentProp = d.GetType().GetProperty("Content");
            // Unlike the Text branch, this one does not return, so an element with both a writable
            // Content and a writable Header gets both updated.
            if (contentProp != null && contentProp.CanWrite)
            {
                var baseContent = GetContent(d) ?? contentProp.GetValue(d) as string ?? string.Empty;
                contentProp.SetValue(d, prefix + baseContent + suffix);
            }
            var headerProp = d.GetType().GetProperty("Header");
            if (headerProp != null && headerProp.CanWrite)
            {
                var baseHeader = GetHeader(d) ?? headerProp.GetValue(d) as string ?? string.Empty;
                headerProp.SetValue(d, prefix + baseHeader + suffix);
            }


        }

        /// <summary>
        /// Reports design mode when the element says so, when no Application object exists, or when
        /// a fresh DependencyObject reports it. An exception in the last check also counts as
        /// design mode, while exceptions in the first two checks just move on to the next one.
        /// </summary>
        static bool IsDesignMode(DependencyObject d)
        {
            try
            {
                if (DesignerProperties.GetIsInDesignMode(d))
                    return true;
            }
            catch { }

            try
            {
                if (Application.Current == null)
                    return true;
            }
            catch { }

            try
            {
                return DesignerProperties.GetIsInDesignMode(new DependencyObject());
            }
            catch
            {
                return true;
            }
        }
    }
}
