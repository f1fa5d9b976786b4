namespace Obtanix.Sid
{
}
