/*
 * Shows text results as a word cloud in an embedded browser page. On load, the window navigates to
 * an HTML template packed in the assembly. When that page finishes loading, Update pushes words to
 * the page script as a JSON array. Only results newer than the last batch sent are pushed, and
 * saveTopID tracks where that batch ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Extras;
using Newtonsoft.Json;

namespace ResponseSystem.Controls
{
    /// <summary>
    /// Interaction logic for WordcloudWindow.xaml
    /// </summary>
    public partial class WordcloudWindow : Window
    {
        ObservableCollectionEx<TextResult> results;
        /// <summary>
        /// True only between the page's LoadCompleted and the window closing; Update sends nothing
        /// while it is false.
        /// </summary>
        public bool _isLoadCompleted = false;
        /// <summary>
        /// ID of the first result in the last list sent; starts at 0.
        /// </summary>
        int saveTopID;

        public WordcloudWindow(ObservableCollectionEx<TextResult> updatedTextList)
        {
            this.results = updatedTextList;
            InitializeComponent();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

            if (results != null)
            {
                // Clearing the flag stops later Update calls from scripting the page while the
                // window closes.
                _isLoadCompleted = false;
            }
            base.OnClosing(e);
        }


        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        public void Update(ObservableCollectionEx<TextResult> updatedTextList)
        {
            this.results = updatedTextList;
            // Before the page is ready, the list is only stored; LoadCompleted later calls Update
            // again to send it.
            if (wordcloudWebBrowser.IsLoaded && _isLoadCompleted)
            {
                try
                {
                    string newJSONData = BuildNewData();
                    wordcloudWebBrowser.InvokeScript("wordcloudAddData", newJSONData);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cannot load wordcloud data: " + ex);
                }
            }
        }

        void wordcloudWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Load the HTML5 document on the page.
            Uri structureUri = new Uri("pack://application:,,,/ResponseSystem;component/Resources/wordcloud_template.html", UriKind.Absolute);
            System.IO.Stream stream = System.Windows.Application.GetResourceStream(structureUri).Stream;
            wordcloudWebBrowser.NavigateToStream(stream);


        }

        void wordcloudWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            _isLoadCompleted = true;
            Update(results);
        }

        private string BuildNewData()
        {
            var wordlist = new System.Collections.Generic.List<string>();

            if (results != null)
            {

                foreach (TextResult tr in results)
                {
                    // Collection stops at the first item whose ID is not above saveTopID. For
                    // example, with saveTopID 5 and IDs 8, 7, 6, 5, 4, the values of 8, 7 and 6
                    // are sent and saveTopID becomes 8.
                    if (saveTopID >= tr.ID)
                    {
                        break;
                    }
                    else
                    {

                        string str = (string)tr.Value;
                        wordlist.Add(str);
                    }
                }
                saveTopID = results.ElementAt(0).ID;
                return JsonConvert.SerializeObject(wordlist);

            }
            return String.Empty;
        }
    }
}
