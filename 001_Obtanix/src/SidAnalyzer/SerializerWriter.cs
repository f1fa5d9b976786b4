namespace Obtanix.SidAnalyzer
{
}
