using System;
using System.Collections.Generic;

namespace SolteLor.Models
{
    /// <summary>
    /// De instellingen zoals ze in het instellingenvenster zijn vastgelegd:
    /// starten met Windows, flitsduur, interval, tekstkleur/grootte/dekking, positie
    /// en welke sessies mee worden genomen.
    /// </summary>
    public class Instellingen
    {
        public bool StartMetWindows { get; set; }
        public int FlitsduurMs { get; set; } = 120;
        public int IntervalMs { get; set; } = 5000;
        public string TekstKleur { get; set; } = "#FFFFFF";
        public double TekstGrootte { get; set; } = 36;
        public double Dekking { get; set; } = 1.0;
        /// <summary>
        /// ToonTekst recognises only these four strings, and any other value shows the text
        /// centred.
        /// </summary>
        public string Positie { get; set; } = "Midden"; // Bovenaan, Midden, Onderaan, Willekeurig
        public bool AutomatischStarten { get; set; }
        public string LicentieSleutel { get; set; } = string.Empty;
        public bool LicentieGeverifieerd { get; set; }
        /// <summary>
        /// Null means the trial has not started yet, and ProefGeldig counts that as valid.
        /// </summary>
        public DateTime? ProefStart { get; set; }
        public List<string> GekozenSessies { get; set; } = new();
    }
}
