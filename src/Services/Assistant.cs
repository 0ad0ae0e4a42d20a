using System;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;

namespace MasterCleaner.Services
{
    /// <summary>One reminder/update notification.</summary>
    public class AssistantMessage
    {
        public string Text;
        public string Button;
        public Action OnButton;
        public string VoiceId;
        public bool Alert;
        public bool Sticky;
        public string Key;
    }
}
