/*
 * Estimates pi by the Monte Carlo method: random points in the unit square are counted when they
 * fall inside the quarter circle, and one billion trials are split among several workers. Main
 * runs the workers as thread pool items, or as dedicated threads through Main3 when the first
 * argument is "watki". Each worker writes its hit count into its own slot of liczbyTrafień and
 * adds its partial estimate to the shared pi under blokada. liczbyTrafień must be allocated before
 * any worker starts, because its length sets each worker's share of trials.
 */
using System;
using System.Threading;
namespace Watki
{
    class Program
    {
        /// <summary>
        /// Shared generator used only to help seed each worker's own generator.
        /// </summary>
        static Random r = new Random();

        /// <summary>
        /// Holds the sum of the partial estimates, which is divided by the worker count at the end
        /// and then overwritten with the pooled estimate.
        /// </summary>
        static double pi = 0.0;

        static readonly object blokada = new object();

        /// <summary>
        /// Each worker writes only the slot at its own index, so these writes need no lock.
        /// </summary>
        static long[] liczbyTrafień;

        static void Main3(string[] args)
        {
            // Starts one dedicated thread per logical processor.
            int licznik = Environment.ProcessorCount;
            liczbyTrafień = new long[licznik];

            ParameterizedThreadStart startownik = new ParameterizedThreadStart(uruchamianieObliczeńPi);
            Thread[] watki = new Thread[licznik];
            for (int i = 0; i < watki.Length; i++)
            {
                Thread watek = new Thread(startownik);
                watki[i] = watek;
                watek.Priority = ThreadPriority.Highest;
                // The loop index is passed as the worker's slot index.
                watek.Start(i);

                Console.WriteLine("Obliczenia zostały uruchomione (wątek główny: " +
                    Thread.CurrentThread.ManagedThreadId.ToString() + ")");
            }           
            foreach(Thread watek in watki)
            {
                // Joining every thread guarantees that all slots and pi are written before they
                // are summed.
                watek.Join();
                Console.WriteLine("Zakończył się wątek nr " + watek.ManagedThreadId);
            }
            long sumaTrafień = 0;
            for (int i = 0; i < watki.Length; i++)
            {
                sumaTrafień += liczbyTrafień[i];
                Console.WriteLine("Liczba trafień w wątku o indeksie " + i + ": " + liczbyTrafień[i]);
            }
            pi /= licznik;
            Console.WriteLine("Średnie pi {0}, błąd {1}", pi, Math.Abs(Math.PI - pi));
            // Pools all hits over all trials: with 4 threads each worker runs 250,000,000 trials,
            // and the estimate is 4 * total hits / 1,000,000,000.
            pi = 4.0 * sumaTrafień / 1000000000.0;
            Console.WriteLine("Ostateczne pi {0}, błąd {1}", pi, Math.Abs(Math.PI - pi));
        }

        static bool CzySąJeszczeJakieśDziałająceWątki()
        {
            int availableThreads, maxThreads, portThreads;
            ThreadPool.GetAvailableThreads(out availableThreads, out portThreads);
            ThreadPool.GetMaxThreads(out maxThreads, out portThreads);
            // Busy pool worker threads are the maximum minus the available count; the port thread
            // values are overwritten and not used.
            int liczbaDziałających = maxThreads - availableThreads;
            Console.WriteLine(availableThreads + " + " + liczbaDziałających + " = " + maxThreads);
            return liczbaDziałających > 0;
        }

        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "watki")
            {
                Main3(args);
                return;
            }
            // Queues five work items per processor, for example 20 items of 50,000,000 trials each
            // on 4 processors.
            int licznik = 5 * Environment.ProcessorCount;
            liczbyTrafień = new long[licznik];

            // Caps the pool at 30 worker threads and 100 completion port threads.
            ThreadPool.SetMaxThreads(30, 100);
            CzySąJeszczeJakieśDziałająceWątki();
            WaitCallback startownik = new WaitCallback(uruchamianieObliczeńPi);
            for (int i = 0; i < licznik; i++)
            {
                ThreadPool.QueueUserWorkItem(startownik, i);
            }
            // Queued work items cannot be joined, so this polls every 100 ms until no pool worker
            // thread is busy.
            do
            {
                Thread.Sleep(100);
            } while (CzySąJeszczeJakieśDziałająceWątki());

            long sumaTrafień = 0;
            for (int i = 0; i < licznik; i++)
            {
                sumaTrafień += liczbyTrafień[i];
                Console.WriteLine("Liczba trafień w wątku o indeksie " + i + ": " + liczbyTrafień[i]);
            }
            pi /= licznik;
            Console.WriteLine("Średnie pi {0}, błąd {1}", pi, Math.Abs(Math.PI - pi));
            pi = 4.0 * sumaTrafień / 1000000000.0;
            Console.WriteLine("Ostateczne pi {0}, błąd {1}", pi, Math.Abs(Math.PI - pi));
        }



        static double obliczPi(long liczbaPrób, out long liczbaTrafień)
        {
            Random generator = new Random(r.Next() & DateTime.Now.Millisecond);
            liczbaTrafień = 0L;
            for (long i = 0L; i < liczbaPrób; i++)
            {
                double x = generator.NextDouble();
                double y = generator.NextDouble();
                // A uniform point lands inside the quarter circle with probability pi/4, which is
                // why the result is multiplied by 4.
                if (x * x + y * y < 1.0)
                    liczbaTrafień++;
            }
            return 4.0 * liczbaTrafień / liczbaPrób;
        }

        static void uruchamianieObliczeńPi(object parametr)
        {
            // Exceptions are caught and printed so that a failing worker does not escape its pool
            // thread.
            try
            {
                int indeks = (int)parametr;

                int czas0 = Environment.TickCount;
                // The out argument writes the hit count straight into this worker's slot.
                double pi1 = obliczPi(1000000000L / liczbyTrafień.Length, out liczbyTrafień[indeks]);
                lock (blokada)
                {
                    pi += pi1;
                }
                int czas1 = Environment.TickCount;
                Console.WriteLine("Pi={0}, błąd={1}", pi1, Math.Abs(Math.PI - pi1));
                Console.WriteLine("Obliczenia trwały {0} ms", czas1 - czas0);
                Console.WriteLine("Obliczenia przeprowadzone w wątku nr {0}", Thread.CurrentThread.ManagedThreadId);
            }
            catch (ThreadAbortException ex)
            {
                Console.WriteLine("Działanie wątku zostało przerwane (" + ex.Message + ") (wątek: " +
                    Thread.CurrentThread.ManagedThreadId + ")");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Wystąpił wyjątek (" + ex.Message + ")  (wątek główny: " +
                    Thread.CurrentThread.ManagedThreadId + ")");
            }
        }
    }
}
