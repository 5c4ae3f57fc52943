using System.Collections.Generic;

namespace SolteLor.Models
{
    /// <summary>
    /// Een sessie uit de bibliotheek. Naast de vaste sessies uit Data/Sessies.json
    /// kun jij eigen sessies toevoegen.
    /// </summary>
    public class Sessie
    {
        public string Naam { get; set; } = string.Empty;
        public string Categorie { get; set; } = "Algemeen";
        /// <summary>
        /// This is not read from file: LaadStandaard sets it false and LaadEigen sets it true.
        /// </summary>
        public bool Eigen { get; set; } // Eigen toegevoegde sessies krijgen True bij laden
        public List<string> Affirmaties { get; set; } = new();
    }
}
