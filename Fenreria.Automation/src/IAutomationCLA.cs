namespace Fenreria.Automation
{
}
