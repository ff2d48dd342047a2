/*
 * Stands in for the registry lookup with fixed answers and no network access.
 * RetrieveServerConnectionInfo accepts four literal code strings and points each at the simulated
 * streaming host on port 1234, throwing InvalidCodeException for anything else. RetrieveServerList
 * builds a fixed list of server entries, and DisplayCodeForServer only writes a log line. No state
 * is kept between calls, so the methods can run in any order. The four accepted codes are the same
 * ones SimServer.Connect turns into screen counts.
 */
using System;
using System.Collections.Generic;
using VirtualPuck.Application.Data;
using NLog;

namespace VirtualPuck.Registry
{
    /// <summary>
    /// Simulated Registry that responds with data needed to connect to the Sim Server.
    /// </summary>
    public class SimRegistry : IRegistry
    {
        /// <summary>
        /// Shared by every instance; only DisplayCodeForServer writes to it.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Matching is exact and case-sensitive because the literal is the receiver of Equals. A
        /// null Code.Value simply fails every comparison and ends in InvalidCodeException, but a
        /// null code throws NullReferenceException on the first access.
        /// </summary>
        public ServerConnectionInfo RetrieveServerConnectionInfo(Code code)
        {
            // For example, "2222" passes, while " 2222" or "22222" fall through to the exception.
            if ("1111".Equals(code.Value) || "2222".Equals(code.Value) || "3333".Equals(code.Value) || "4444".Equals(code.Value))
            {
                // The caller's Code object is echoed back unchanged. The host comes from a
                // MainWindow constant, so changing that constant redirects every accepted code.
                return new ServerConnectionInfo
                {
                    Code = code,

                    /// Get port 1234
                    Host = VirtualPuck.View.MainWindow.SIM_STREAMING_HOST,
                    Port = 1234
                };
            }
            else
            {
                // The rejected value travels with the exception, so callers can report which code
                // failed.
                throw new InvalidCodeException(code.Value);
            }
        }

        /// <summary>
        /// A new list is built on each call, so a caller can change it without affecting later
        /// calls. The list holds 49 entries, with identifiers sim_server_0 through sim_server_48 in
        /// order, each one unique.
        /// </summary>
        public List<ServerInfo> RetrieveServerList()
        {
            return new List<ServerInfo>()
            {
               new ServerInfo{  Identifier = "sim_server_0",   Name = "GH-4C-SE"},
               new ServerInfo{  Identifier = "sim_server_1",   Name = "GH-4C-SF"},
               new ServerInfo{  Identifier = "sim_server_2",   Name = "GH-4C-SG"},
               new ServerInfo{  Identifier = "sim_server_3",   Name = "GH-5WA Project Room"},
               new ServerInfo{  Identifier = "sim_server_4",   Name = "GH1ESpace"},
               new ServerInfo{  Identifier = "sim_server_5",   Name = "GH1ESpace3"},
               new ServerInfo{  Identifier = "sim_server_6",   Name = "GH1NEMaint"},
               new ServerInfo{  Identifier = "sim_server_7",   Name = "GH2E Center A"},
               new ServerInfo{  Identifier = "sim_server_8",   Name = "GH2E Center B"},
               new ServerInfo{  Identifier = "sim_server_9",   Name = "GH4CPE"},
               new ServerInfo{  Identifier = "sim_server_10",  Name = "GH4CWestPres"},
               new ServerInfo{  Identifier = "sim_server_11",  Name = "GH4E Hollister media:scape"},
               new ServerInfo{  Identifier = "sim_server_12",  Name = "GH4ECorporateStrategy"},
               new ServerInfo{  Identifier = "sim_server_13",  Name = "GH4EFINANCE"},
               new ServerInfo{  Identifier = "sim_server_14",  Name = "GH4EGATHERINGA"},
               new ServerInfo{  Identifier = "sim_server_15",  Name = "GH4EGSRProjectRoom"},
               new ServerInfo{  Identifier = "sim_server_16",  Name = "GH4ELoveHowYouWork"},
               new ServerInfo{  Identifier = "sim_server_17",  Name = "GH4EMEETINGA"},
               new ServerInfo{  Identifier = "sim_server_18",  Name = "RCU"},
               new ServerInfo{  Identifier = "sim_server_19",  Name = "SFT-Conf-Call"},
               new ServerInfo{  Identifier = "sim_server_20",  Name = "LakesideFlightSchool"},
               new ServerInfo{  Identifier = "sim_server_21",  Name = "WorkCafe Lounge Media:Scape 2"},
               new ServerInfo{  Identifier = "sim_server_22",  Name = "Conf, WorkCafé Lounge Media:Scape"},
               new ServerInfo{  Identifier = "sim_server_23",  Name = "MediaScape:GH4WSouthA"},
               new ServerInfo{  Identifier = "sim_server_24",  Name = "MediaScape:GH4WSouthB"},
               new ServerInfo{  Identifier = "sim_server_25",  Name = "GH3EFinInfocus"},
               new ServerInfo{  Identifier = "sim_server_26",  Name = "GH3EFinInfocus2"},
               new ServerInfo{  Identifier = "sim_server_27",  Name = "seatmediascape"},
               new ServerInfo{  Identifier = "sim_server_28",  Name = "Resource, WCNB10C"},
               new ServerInfo{  Identifier = "sim_server_29",  Name = "Resource, WCNB1C"},
               new ServerInfo{  Identifier = "sim_server_30",  Name = "Resource, ENGSYSPR"},
               new ServerInfo{  Identifier = "sim_server_31",  Name = "Conf, WorkCafé Meeting Room B"},
               new ServerInfo{  Identifier = "sim_server_32",  Name = "Conf, WorkCafé Meeting Room C"},
               new ServerInfo{  Identifier = "sim_server_33",  Name = "Telepres, Grand Rapids GH2E"},
               new ServerInfo{  Identifier = "sim_server_34",  Name = "Telepres, Grand Rapids GH3E-C"},
               new ServerInfo{  Identifier = "sim_server_35",  Name = "Telepres, Grand Rapids GH4E-D"},
               new ServerInfo{  Identifier = "sim_server_36",  Name = "Telepres, Grand Rapids GH4W-K"},
               new ServerInfo{  Identifier = "sim_server_37",  Name = "Telepres, Grand Rapids IC Pilot Studio 1"},
               new ServerInfo{  Identifier = "sim_server_38",  Name = "Telepres, Grand Rapids IC Pilot Studio 2"},
               new ServerInfo{  Identifier = "sim_server_39",  Name = "Telepres, Grand Rapids KWE Office"},
               new ServerInfo{  Identifier = "sim_server_40",  Name = "Conf, SULC6"},
               new ServerInfo{  Identifier = "sim_server_41",  Name = "Conf, SULC7"},
               new ServerInfo{  Identifier = "sim_server_42",  Name = "Conf, SULC8"},
               new ServerInfo{  Identifier = "sim_server_43",  Name = "Conf, SULC9"},
               new ServerInfo{  Identifier = "sim_server_44",  Name = "Conf, SULCB"},
               new ServerInfo{  Identifier = "sim_server_45",  Name = "Conf, SULCC"},
               new ServerInfo{  Identifier = "sim_server_46",  Name = "Conf, SULCD"},
               new ServerInfo{  Identifier = "sim_server_47",  Name = "Conf, SULCF"},
               new ServerInfo{  Identifier = "sim_server_48",  Name = "Conf, SULCH"}
            };
        }

        /// <summary>
        /// Sends nothing anywhere: the id is only logged at Info level, so in simulation no code
        /// appears on any screen.
        /// </summary>
        public void DisplayCodeForServer(string serverId)
        {
            logger.Info("PRETENDING to ask server {0} to display code on screen.", serverId);
        }
    }
}
