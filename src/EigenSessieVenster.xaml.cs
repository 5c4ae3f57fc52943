/*
 * Lets the user create or replace a custom session from a name, an optional category and a block
 * of affirmations, one per line. On save it checks the input and merges the session into the
 * stored list of custom sessions, then closes with a DialogResult that tells the caller whether
 * anything was saved.
 */
using System;
using System.Linq;
using System.Windows;
using SolteLor.Models;
using SolteLor.Services;

namespace SolteLor;

public partial class EigenSessieVenster : Window
{
    public EigenSessieVenster()
    {
        InitializeComponent();
    }

    private void Opslaan_Click(object afzender, RoutedEventArgs e)
    {
        string naam = NaamInvoer.Text.Trim();
        // Splitting on '\n' and then trimming also removes the '\r' of Windows line endings. Blank
        // lines are dropped, so "a\r\n\r\nb" gives two affirmations.
        var affirmaties = AffirmatiesInvoer.Text
            .Split('\n')
            .Select(a => a.Trim())
            .Where(a => a.Length > 0)
            .ToList();

        if (naam.Length == 0)
        {
            MessageBox.Show(this, "Geef de sessie een naam.", "Ontbreekt",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        if (affirmaties.Count == 0)
        {
            MessageBox.Show(this, "Voer minstens één affirmatie in (één per regel).", "Ontbreekt",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // The name match ignores case, so saving "Rust" replaces a stored "rust" and no duplicate
        // is kept.
        var eigen = SessieBibliotheek.LaadEigen();
        // verwijder evt. bestaande met dezelfde naam
        eigen.RemoveAll(s => string.Equals(s.Naam, naam, StringComparison.OrdinalIgnoreCase));
        eigen.Add(new Sessie
        {
            Naam = naam,
            Categorie = string.IsNullOrWhiteSpace(CategorieInvoer.Text)
                ? "Eigen"
                : CategorieInvoer.Text.Trim(),
            Affirmaties = affirmaties,
            Eigen = true,
        });
        SessieBibliotheek.BewaarEigen(eigen);

        // Setting DialogResult to true is how the caller learns that a session was written.
        DialogResult = true;
        Close();
    }

    private void Annuleren_Click(object afzender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
