using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Extras;
using ResponseSystem.Model.Helpers;
using ScreenCaptureLib;
using System.Windows.Resources;

namespace ResponseSystem.ViewModel
{
}
