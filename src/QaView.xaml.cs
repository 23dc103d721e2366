using System.Windows.Controls; public partial class QaView:Grid {public QaView(){InitializeComponent();}
}
