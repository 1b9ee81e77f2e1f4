/*
 * Console host that builds the DCU and two extra items and prints every property change of all of
 * them. It runs the tracer until Enter is pressed, then stops the tracer and the items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace VELNONIA.OzDCU
{
    class Program
    {
        static void Main(string[] args)
        {
            // Sends Trace output, including LogUtility.Debug, to the console.
            Trace.Listeners.Add(new ConsoleTraceListener());

            DCU dcu = new DCU();
            LaserEngeryMonitor monitor = new LaserEngeryMonitor();
            LCDDeviceLeft lcd = new LCDDeviceLeft(dcu);
            RunningParamTracer tracer = new RunningParamTracer(dcu);

            // The list holds the DCU's five devices followed by the monitor and the LCD, so both
            // loops below cover all seven.
            List<DCUItem> items = new List<DCUItem>(dcu.Items) { monitor, lcd };

            foreach (DCUItem item in items)
            {
                // The handler is attached before Enable, so changes raised while enabling are
                // printed too; each value is read back by reflection from the property name.
                item.PropertyChanged += (s, e) =>
                {
                    DCUItem sender = (DCUItem)s;
                    Console.WriteLine("{0}: {1} = {2}", sender.Name ?? sender.GetType().Name, e.PropertyName, sender.GetType().GetProperty(e.PropertyName).GetValue(sender));
                };
                item.Enable();
            }
            tracer.Run();

            Console.ReadLine();

            tracer.Stop();
            // Every item is asked to disable before any wait starts, so a slow item does not delay
            // Disable reaching the others.
            foreach (DCUItem item in items)
                item.Disable();
            foreach (DCUItem item in items)
                item.WaitForDisabled();
        }
    }
}
