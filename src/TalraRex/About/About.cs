using System.Windows.Forms;
using TalraRex.Domain;

namespace TalraRex.About
{
    public partial class About : Form
    {
        public About()
        {
            InitializeComponent();
            labelVersion.Text = "Version " + new Configuration().Version;
        }
    }
}
