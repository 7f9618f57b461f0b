namespace BeldaNor;

// SKELETON: the main window issue fills it.
internal sealed class FrmDad : Form
{
}
