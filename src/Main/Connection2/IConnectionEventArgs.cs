namespace Quabedor.Communication.Connection2
{
}
