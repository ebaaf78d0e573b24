/*
 * Drives the simulated input adapters the way a host engine would, one event shape at a time. For
 * each shape it prints the declared advance-time settings, creates an adapter for SensorReading
 * payloads and runs its Start on a worker thread for about RunMilliseconds. The main thread waits
 * on ReadySignal; each time the signal fires it drains the queue with PrintQueued and starts
 * Resume on a fresh thread, so filling and emptying the queue take turns. When the time runs out
 * it calls Stop, joins the last worker, resumes once more if the adapter has not reached Stopped,
 * and prints whatever is still queued.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Microsoft.ComplexEventProcessing;
using Microsoft.ComplexEventProcessing.Adapters;
using StreamInsight.Samples.InputAdapters.DataSimulator;

namespace DataSimulator.Example
{
    /// <summary>
    /// The caller's payload: a sensor reading that Init() gives a random value.
    /// </summary>
    public class SensorReading : IRandomInit
    {
        public double Value { get; set; }

        public void Init()
        {
            // NextDouble lies in [0, 1), so Value runs from 0 to 100 after scaling; rounding to
            // two places turns 0.123456 into 12.35.
            Value = Math.Round(Random.Shared.NextDouble() * 100, 2);
        }
    }

    /// <summary>
    /// Plays the engine's part: runs one adapter of each event shape for about a second.
    /// </summary>
    public static class Program
    {
        private const int RunMilliseconds = 1000;

        public static void Main()
        {
            var config = new SimulatedDataInputConfig { CtiFrequency = 3, EventInterval = 100 };
            var factory = new SimulatedDataInputFactory();

            foreach (EventShape shape in Enum.GetValues<EventShape>())
            {
                AdvanceTimeSettings settings = factory.DeclareAdvanceTimePolicy<SensorReading>(config, shape);
                Console.WriteLine($"{shape}: advance time every {settings.EventCount} events, delay {settings.Delay}, policy {settings.Policy}");

                InputAdapterBase adapter = factory.Create<SensorReading>(config, shape);
                // InputAdapterBase answers Full once the queue holds this many events, so a
                // capacity of 4 makes the adapter pause several times within the second and
                // exercises the Ready/Resume loop below.
                adapter.QueueCapacity = 4;
                // This variable always holds the latest worker (Start or a later Resume), which is
                // the one joined after Stop.
                var running = new Thread(adapter.Start);
                running.Start();

                var clock = Stopwatch.StartNew();
                long left;
                // left is recomputed on each pass so the total wait stays within RunMilliseconds;
                // after 700 ms the next WaitOne waits at most 300 ms. A timeout makes WaitOne
                // return false and ends the loop, and because ReadySignal is an AutoResetEvent,
                // each Ready call releases only one wait.
                while ((left = RunMilliseconds - clock.ElapsedMilliseconds) > 0
                    && adapter.ReadySignal.WaitOne(TimeSpan.FromMilliseconds(left)))
                {
                    // The queue was full: take its events, then resume the adapter on a thread.
                    PrintQueued(adapter);
                    running = new Thread(adapter.Resume);
                    running.Start();
                }

                // Stop only sets the state to Stopping and does not wait, so Join waits for the
                // last worker to return before the state is read.
                adapter.Stop();
                running.Join();
                if (adapter.AdapterState != AdapterState.Stopped)
                {
                    // It paused on a full queue before it saw the stop: resume it so that it does.
                    adapter.Resume();
                }
                Console.WriteLine("  left in the queue:");
                PrintQueued(adapter);
                Console.WriteLine($"  state: {adapter.AdapterState}");
                Console.WriteLine();
            }

            factory.Dispose();
        }

        private static void PrintQueued(InputAdapterBase adapter)
        {
            // Dequeues under the queue's lock until it is empty, oldest entry first.
            while (adapter.TryDequeue(out object queued))
            {
                // Queued entries are plain objects, so the type pattern picks the shape; an edge
                // shows an end time only for End edges, and any other object falls back to
                // ToString.
                Console.WriteLine(queued switch
                {
                    PointEvent<SensorReading> e => Line("Point", e.StartTime, null, e.Payload),
                    IntervalEvent<SensorReading> e => Line("Interval", e.StartTime, e.EndTime, e.Payload),
                    EdgeEvent<SensorReading> e => Line($"Edge {e.EdgeType}", e.StartTime,
                        e.EdgeType == EdgeType.End ? e.EndTime : null, e.Payload),
                    _ => queued.ToString(),
                });
            }
        }

        private static string Line(string kind, DateTimeOffset start, DateTimeOffset? end, SensorReading payload)
        {
            // A null end interpolates as empty text, so Point and Start-edge lines leave the end
            // field blank; -10 left-aligns the kind in ten columns.
            return $"  {kind,-10} start {start:HH:mm:ss.fff}  end {end:HH:mm:ss.fff}  value {payload.Value}";
        }
    }
}
