/*
 * Runs a ping-like DNS probe from the command line. Options are parsed first, and their callbacks
 * fill the Program instance's fields; the two positional arguments give the name to query and the
 * server address. One question is built once and sent over UDP to port 53 the requested number of
 * times, each time with a new header id. The reply matching that id is timed and summarized. After
 * the loop, totals, loss and min/max/average times are printed as text or CSV.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Mono.Options;
using dnsping.Messages;
using System.Collections.Generic;
using System.Threading;

namespace dnsping
{
    class Program
    {
        private int m_count = 4;                                // Numero de veces que tenemos que hacer el request
        private float m_wait = 1000f;                           // Si existe 1000 ms (1 seg) de espera entre solicitudes
        private float m_timeout = 2000f;                        // 2000 ms de espera para recibir respuesta
        private bool m_quiet = false;
        private bool m_csv = false;
        private bool m_verbose = false;
        private bool m_recursion_desired = false;               // La peticion busca recursividad??
        
        /// <summary>
        /// Query type, changed by the type option through QueryType.
        /// </summary>
        private RRQTypes m_qtype = RRQTypes.A;

        /// <summary>
        /// Arguments no option consumed: index 0 is the name to query, index 1 the server.
        /// </summary>
        private List<string> m_unhandled_params;

        static void Main(string[] args)
        {
            /* Definimos las opciones y todo eso */
            OptionSet op = new OptionSet();

            Program MyApp = new Program();

            // We can pass an action to assign the values to properties

            MyApp.DefinirAndProcesarOpciones(op, args, MyApp);

            // Anything other than exactly two positional arguments prints usage and exits with -1.
            if (MyApp.m_unhandled_params.Count != 2)
            {
                Console.WriteLine("Incorrect parameter count (too few or too many)\n");
                Console.WriteLine("Use:\n\tdnsping [options] domain_name name_server_ip");
                Console.WriteLine();
                Console.WriteLine("Valid options:");
                Console.WriteLine();
                op.WriteOptionDescriptions(Console.Out);
                System.Environment.Exit(-1);
            }

            // A count of zero or less exits with 0 before any socket is opened.
            if (MyApp.m_count <= 0)
            {
                System.Environment.Exit(0);
            }
            
            // Receive overwrites this with the sender of each datagram.
            IPEndPoint dns_endpoint = new IPEndPoint(IPAddress.Any, 0);

            // This UdpClient constructor connects the socket to the server on port 53, so Send
            // needs no endpoint.
            UdpClient udpClient = new UdpClient(MyApp.m_unhandled_params[1],  53);             //53 is DNS port

            // Milliseconds, truncated from the float; a timeout option of 0.5 gives 500.
            udpClient.Client.ReceiveTimeout = (int)MyApp.m_timeout;

            // The message and its question are built once; only the header is replaced on each
            // pass.
            DnsMessages dns = new DnsMessages();
            DnsDomainName qname = new DnsDomainName(MyApp.m_unhandled_params[0]);
            DnsQuestion question = new DnsQuestion(qname, MyApp.m_qtype, RRQClass.IN);

            dns.Question = question;
            
            DateTime request;
            DateTime response;
            TimeSpan timeSpan;

            int qSended = 0;
            int qReceived = 0;
            
            Double spanTimeAcumulado = 0;
            // Both start at the opposite extreme, so the first reply sets min and max.
            Single spanMin = float.MaxValue;
            Single spanMax = float.MinValue;

            if (!MyApp.m_quiet)
                Console.WriteLine("\nDnsping {0}\n", MyApp.m_unhandled_params[1]);

            for (int c = 0; c < MyApp.m_count; c++)
            {
                // The loop index is used as the message id, so each query gets its own id (its low
                // 16 bits past 32767).
                DnsHeader dh = new DnsHeader((Int16)c, false, 
                                                                DnsHeader.Opcode.QUERY, 
                                                                false, 
                                                                false,
                                                                MyApp.m_recursion_desired, 
                                                                false, 0, 
                                                                DnsHeader.Rcode.OK,
                                                                1,
                                                                0,
                                                                0,
                                                                0);

                dns.Header = dh;

                // Sends dns.Length bytes of the freshly serialized message.
                udpClient.Send(dns.GetByteArray(), dns.Length);

                // Timing starts once Send has returned.
                request = DateTime.Now;
                qSended += 1;

                try
                {
                    Byte[] ba = udpClient.Receive(ref dns_endpoint);

                    // A late reply to an earlier query carries another id and is dropped.
                    while ((Int16)((ba[0] << 8) | ba[1]) != dh.ID)
                        ba = udpClient.Receive(ref dns_endpoint);

                    response = DateTime.Now;

                    // Covers the whole wait, including replies dropped for a wrong id.
                    timeSpan = response.Subtract(request);

                    qReceived += 1;
                    spanTimeAcumulado += timeSpan.TotalMilliseconds;

                    if (timeSpan.TotalMilliseconds > spanMax)
                    {
                        spanMax = (Single)timeSpan.TotalMilliseconds;
                    }

                    if (timeSpan.TotalMilliseconds < spanMin)
                    {
                        spanMin = (Single)timeSpan.TotalMilliseconds;
                    }

                    // Parsing happens after the timestamp, so it is not part of the measured time.
                    DnsMessages rspDns = new DnsMessages(ba);

                    // Unless quiet, shows the first answer when there is one, otherwise the
                    // reply's response code.
                    if (!MyApp.m_quiet)
                        Console.WriteLine("Reply from {0}: {1} time {2:F3} ms", MyApp.m_unhandled_params[1], 
                                                                                                            rspDns.Header.AnswerCount > 0 ? rspDns.Answers[0].ToString() : rspDns.Header.Flags.RCODE.ToString(), 
                                                                                                            timeSpan.TotalMilliseconds);
                    
                    // Verbose mode adds the full parsed reply.
                    if (MyApp.m_verbose)
                        Console.WriteLine("{0}", rspDns.ToString());
                }
                catch (SocketException se)
                {
                    // SocketErrorCode uses the Windows numbering on every platform: 10060 is a
                    // timeout and 10054 connection reset, on Windows for instance after an ICMP port unreachable.
                    if (se.SocketErrorCode == SocketError.TimedOut)
                    {
                        if (!MyApp.m_quiet) Console.WriteLine("No reply from {0} for {1} - Connection timed out.", MyApp.m_unhandled_params[1], MyApp.m_unhandled_params[0]);
                    }
                    else if (se.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        if (!MyApp.m_quiet) Console.WriteLine("No reply from {0} for {1} - Connection reset by peer.", MyApp.m_unhandled_params[1], MyApp.m_unhandled_params[0]);
                    }
                    else
                    {
                        if (!MyApp.m_quiet) Console.WriteLine("No reply from {0} for {1}", MyApp.m_unhandled_params[1], MyApp.m_unhandled_params[0]);
                    }

                    udpClient.Client.Blocking = true;
                }

                // Waits only between queries, not after the last one.
                if ((c + 1) < MyApp.m_count)
                {
                    Thread.Sleep((Int32)MyApp.m_wait);
                }
            }

            MostrarEstadisticas(MyApp, qSended, qReceived, spanTimeAcumulado, spanMin, spanMax);
        }

        /// <summary>
        /// Loss is lost/sent in the P1 format: 4 sent and 3 received gives 0.25, shown as a
        /// percentage with one decimal. The average divides the total time by replies only. The
        /// sent count is at least 1 here because a count below 1 exits earlier.
        /// </summary>
        private static void MostrarEstadisticas(Program MyApp, int enviados, int recibidos, Double spanTimeAcumulado, Single spanMin, Single spanMax)
        {
            if (!MyApp.m_quiet)
                Console.WriteLine();

            if (!MyApp.m_csv)
            {
                // With replies, min, max and average are printed; with none, only the counts,
                // because the extremes still hold their start values.
                if (recibidos > 0)
                {
                    Console.WriteLine("Sended: {0}, Received: {1}, Lost: {2} <{3:P1}>\nMin: {4:F3}, Max: {5:F3}, Average: {6:F3}", enviados,
                                                                                                                                                                recibidos,
                                                                                                                                                                (enviados - recibidos),
                                                                                                                                                                (double)(enviados - recibidos) / enviados,
                                                                                                                                                                spanMin,
                                                                                                                                                                spanMax,
                                                                                                                                                                spanTimeAcumulado / recibidos);
                }
                else
                {
                    Console.WriteLine("Sended: {0}, Received: {1}, Lost: {2}. 100% packets lost", enviados, recibidos, (enviados - recibidos));
                }
            }
            else
            {
                if (recibidos > 0)
                {
                    Console.WriteLine("Sended;Received;Lost;Min;Max;Average");
                    Console.WriteLine("{0};{1};{2};{3:F3};{4:F3};{5:F3}", enviados, recibidos, (enviados - recibidos), spanMin, spanMax, spanTimeAcumulado / recibidos);
                }
                else
                {
                    Console.WriteLine("Sended;Received;Lost;Min;Max;Average");
                    // With no replies, the time columns are written as zeros.
                    Console.WriteLine("{0};{1};{2};{3:F1};{4:F1};{5:F1}", enviados, recibidos, (enviados - recibidos), 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Registers each option with a callback that writes into MyApp; the callbacks run inside
        /// Parse, which returns the arguments no option took. A name like "c|count=" accepts -c or
        /// --count and requires a value.
        /// </summary>
        private void DefinirAndProcesarOpciones(OptionSet op, string[] args, Program MyApp)
        {
            op.Add<int>("c|count=", "Repeat count", option =>
            {
                MyApp.m_count = option;
            });

            op.Add<float>("i|interval=", "Interval to wait between querys, in seconds", option =>
            {
                // Seconds to milliseconds: 1.5 gives 1500.
                MyApp.m_wait = option * 1000;
            });            

            op.Add<float>("W|timeout=", "Time to wait for a response, in seconds.", option =>
            {
                MyApp.m_timeout = option * 1000;
            });            

            op.Add("quiet", "Be quiet", option =>
            {
                MyApp.m_quiet = true;
            });

            op.Add("csv", "Output results in .csv format", option =>
            {
                MyApp.m_csv = true;
            });

            op.Add("verbose", "Be berbose", option =>
            {
                MyApp.m_verbose = true;
            });

            op.Add("rd", "Recursion Desired", option =>
            {
                MyApp.m_recursion_desired = true;
            });

            // The text is mapped by QueryType when the option is parsed.
            op.Add("t|type=", "Query type [A, NS, TXT, SOA, MX, PTR, CNAME, ANY]", option =>
            {
                MyApp.m_qtype = QueryType(option);
            });

            /* Definimos las opciones y todo eso */
            MyApp.m_unhandled_params = op.Parse(args);
        }

        /// <summary>
        /// Matches the value in upper case against eight names; anything else prints a message and
        /// falls back to A.
        /// </summary>
        private RRQTypes QueryType(string option)
        {
            String upper_option = option.ToUpper();

            RRQTypes type = RRQTypes.A;

            if (upper_option.CompareTo("A") == 0)
            {
                type = RRQTypes.A;
            }
            else if (upper_option.CompareTo("NS") == 0)
            {
                type = RRQTypes.NS;
            }
            else if (upper_option.CompareTo("CNAME") == 0)
            {
                type = RRQTypes.CNAME;
            }
            else if (upper_option.CompareTo("SOA") == 0)
            {
                type = RRQTypes.SOA;
            }
            else if (upper_option.CompareTo("PTR") == 0)
            {
                type = RRQTypes.PTR;
            }
            else if (upper_option.CompareTo("MX") == 0)
            {
                type = RRQTypes.MX;
            }
            else if (upper_option.CompareTo("TXT") == 0)
            {
                type = RRQTypes.TXT;
            }
            else if (upper_option.CompareTo("ANY") == 0)
            {
                type = RRQTypes.ANY;
            }
            else
            {
                Console.WriteLine("Pone bien lo garfio fiera pone!!");
                type = RRQTypes.A;
            }

            return type;
        }
    }
}
