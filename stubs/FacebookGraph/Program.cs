// Starts the Graph API stand-in at the setting FACEBOOK_GRAPH_URL, the same one the Facebook SDK
// stand-in reads, with the seed data beside it.
using System;
using System.IO;
using System.Threading;
using FacebookGraph;

string url = Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_URL") ?? "http://localhost:5099/";
using var server = new GraphServer(url, Path.Combine(AppContext.BaseDirectory, "seed.json"));
Console.WriteLine("Graph stand-in listening on " + url);
Thread.Sleep(Timeout.Infinite);
