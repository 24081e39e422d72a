using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Helpers;

namespace ResponseSystem.Controls
{
}
