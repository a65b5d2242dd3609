/*
 * Tests the game's popup queue by driving the real popup window through its buttons and reading
 * its text back. PopupView finds the single PopupWindowUI in the scene and reads its children by
 * fixed hierarchy paths. Each test instance first clears PopupHelper's static state, so every test
 * starts with no cached popup. The tests then check titles, button labels, the count of waiting
 * popups and the order in which result and text callbacks fire.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ZenleVia.PlanetFactory.Tests
{
    /// <summary>The popup window the game's PopupHelper instantiates, read through its prefab's objects.</summary>
    public sealed class PopupView
    {
        readonly Transform root;
        PopupView(Transform root) => this.root = root;

        /// <summary>
        /// Returns null when no PopupWindowUI exists yet, which is the case before PopupHelper has
        /// shown anything.
        /// </summary>
        public static PopupView Find()
        {
            var ui = UnityEngine.Object.FindFirstObjectByType<PopupWindowUI>();
            return ui != null ? new PopupView(ui.transform) : null;
        }

        /// <summary>
        /// Transform.Find returns null for a missing path, so a renamed prefab child surfaces here
        /// as a NullReferenceException rather than a failed assertion.
        /// </summary>
        T Get<T>(string path) => root.Find(path).GetComponent<T>();
        /// <summary>
        /// Visibility is read from the Panel child, not the root, because a closed popup stays in
        /// the scene with only its panel inactive.
        /// </summary>
        public bool Shown => root.Find("Panel").gameObject.activeInHierarchy;
        public string Title => Get<TMP_Text>("Panel/Title").text;
        public string Content => Get<TMP_Text>("Panel/Content").text;
        public Button Accept => Get<Button>("Panel/AcceptButton");
        public Button Close => Get<Button>("Panel/CloseButton");
        public string AcceptText => Get<TMP_Text>("Panel/AcceptButton").text;
        public string CloseText => Get<TMP_Text>("Panel/CloseButton").text;
        public TMP_InputField Input => Get<TMP_InputField>("Panel/InputField");
        public string Placeholder => Get<TMP_Text>("Panel/InputField/Placeholder").text;

        /// <summary>A fresh world is a fresh program: PopupHelper's static cache of its popup (kept for the program's
        /// life by DontDestroyOnLoad) starts empty, as after Unity's domain reload on entering play mode.</summary>
        public static void ForgetPopupOfEarlierWorld()
        {
            // Const fields are skipped because they cannot be set; value-type fields get their
            // default via Activator and reference fields get null.
            foreach (FieldInfo f in typeof(PopupHelper).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (!f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        }
    }

    public class PopupTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test in the
        /// class.
        /// </summary>
        public PopupTests() => PopupView.ForgetPopupOfEarlierWorld();

        [Fact]
        public void InformationPopupShowsTitleAndContentWithCloseOnlyAndHidesOnClose()
        {
            Boot();
            PopupHelper.ShowPopup("Hello", "World");
            // One frame lets the instantiated popup lay out its text and buttons before they are
            // read.
            Step();

            var popup = PopupView.Find();
            Assert.NotNull(popup);
            Assert.True(popup.Shown);
            Assert.Equal("Hello", popup.Title);
            Assert.Equal("World", popup.Content);
            Assert.Equal("Close", popup.CloseText);
            Assert.False(popup.Accept.isActiveAndEnabled);
            Assert.False(popup.Input.isActiveAndEnabled);

            popup.Close.Click();
            Step();
            Assert.False(popup.Shown);
            Assert.Empty(Errors);
        }

        [Fact]
        public void StackedPopupsShowTheWaitingCountAndReportAcceptCloseAndInputText()
        {
            Boot();
            var results = new List<string>();
            PopupHelper.ShowPopup("Sure?", "Really", r => results.Add($"sure:{r}"), "No", "Yes");
            Step();
            var popup = PopupView.Find();
            // Text left in the field here must not reach the input popup shown later, which is
            // checked as an empty field below.
            popup.Input.text = "left over";
            PopupHelper.ShowInputPopup("Name", "Type a name", r => results.Add($"name:{r}"), t => results.Add($"text:{t}"));
            // There is no Step between these calls, and the window already shows the newest popup
            // at the next assertion.
            PopupHelper.ShowPopup("Note", "Three popups");

            // The top popup is the last one; two wait behind it.
            Assert.Equal("Note", popup.Title);
            Assert.Equal("Close (2)", popup.CloseText);
            Assert.False(popup.Accept.isActiveAndEnabled);
            Assert.False(popup.Input.isActiveAndEnabled);
            popup.Close.Click();
            Step();

            // The input popup begins again: field shown and cleared, placeholder set, accept shown.
            Assert.Equal("Name", popup.Title);
            Assert.Equal("Close (1)", popup.CloseText);
            Assert.Equal("Accept", popup.AcceptText);
            Assert.True(popup.Accept.isActiveAndEnabled);
            Assert.True(popup.Input.isActiveAndEnabled);
            Assert.Equal("", popup.Input.text);
            Assert.Equal("Input here...", popup.Placeholder);
            popup.Input.text = "Ada";
            // Both callbacks run synchronously on click, the result first and then the typed text,
            // before any frame passes.
            popup.Accept.Click();
            Assert.Equal(new[] { "name:True", "text:Ada" }, results);
            Step();

            Assert.Equal("Sure?", popup.Title);
            Assert.Equal("No", popup.CloseText);
            Assert.Equal("Yes", popup.AcceptText);
            Assert.True(popup.Accept.isActiveAndEnabled);
            Assert.False(popup.Input.isActiveAndEnabled);
            popup.Close.Click();
            Step();
            Assert.Equal(new[] { "name:True", "text:Ada", "sure:False" }, results);
            Assert.False(popup.Shown);

            // Closing an input popup reports false with the text typed.
            results.Clear();
            // With the queue empty, the popup shows at once and the close label carries no waiting
            // count.
            PopupHelper.ShowInputPopup("Name", "Again", r => results.Add($"name:{r}"), t => results.Add($"text:{t}"));
            Assert.True(popup.Shown);
            Assert.Equal("Close", popup.CloseText);
            popup.Input.text = "Bo";
            popup.Close.Click();
            Step();
            Assert.Equal(new[] { "name:False", "text:Bo" }, results);
            Assert.False(popup.Shown);
            Assert.Empty(Errors);
        }
    }
}
