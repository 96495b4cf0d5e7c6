// Stand-in for Microcharts.Chart, the chart type that AccountItemA.ChartData names; nothing
// draws it.
namespace Microcharts
{
    public class Chart
    {
    }
}
