using System.Windows;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
}
