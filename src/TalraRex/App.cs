using TalraRex.Domain;
using Serializer;
using System.Windows;

namespace TalraRex
{
    public partial class App : Application
    {

    }
}
