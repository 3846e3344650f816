/*
 * Builds the PowerShell-style argument string for a cleanup script from the tree node the user
 * selected. parametersForNode matches the node's level and its own or ancestors' Name against
 * fixed directory paths, then turns on a subset of the correction flags and may set the two
 * filters from node texts. scriptParametersForNode then writes out every flag and both filters in
 * a fixed order, and quoteArgument wraps each filter as a single-quoted literal. A node that
 * matches no rule raises an exception instead of producing arguments.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Rechte_Bereinigung {
    class ScriptParameters {
        /// <summary>
        /// Every flag starts false, so a flag that the matched rule doesn't set is passed to the
        /// script as $false.
        /// </summary>
        private bool correctionTauschSchularten = false;
        private bool correctionTauschSchulartKlassen = false;
        private bool correctionTauschSchulartKlassenKlasse = false;
        private bool correctionTauschSchulartLehrer = false;
        private bool correctionTauschSchulartSchulweit = false;
        private bool correctionTauschProjekte = false;
        private bool correctionTauschProjekteProjekte = false;

        private bool correctionBenutzerSchueler = false;
        private bool correctionBenutzerSchuelerSchulart = false;
        private bool correctionBenutzerSchuelerSchulartKlasse = false;
        private bool correctionBenutzerSchuelerSchulartKlassenSchueler = false;

        /// <summary>
        /// A filter that the matched rule doesn't set is still passed, as the literal 'empty'.
        /// </summary>
        private string  filterSchulart = "empty";
        private string filterKlasse = "empty";
        /// <summary>
        /// Each fragment starts with a space, so the result has a leading space and always lists
        /// all thirteen parameters. For a level-3 node with text GS under the Schueler node, the
        /// output holds -correctionBenutzerSchueler $false, the other three Schueler flags as
        /// $true, -filterSchulart 'GS' and -filterKlasse 'empty'.
        /// </summary>
        public static string scriptParametersForNode(TreeNode node) {
            ScriptParameters parameters = parametersForNode(node);

            String scriptArgs = "";
            scriptArgs = scriptArgs + string.Format(" -correctionTauschSchularten {0}", parameters.correctionTauschSchularten ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionTauschSchulartKlassen {0}", parameters.correctionTauschSchulartKlassen ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionTauschSchulartKlassenKlasse {0}", parameters.correctionTauschSchulartKlassenKlasse ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionTauschSchulartLehrer {0}", parameters.correctionTauschSchulartLehrer ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionTauschSchulartSchulweit {0}", parameters.correctionTauschSchulartSchulweit ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionTauschProjekte {0}", parameters.correctionTauschProjekte ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionTauschProjekteProjekte {0}", parameters.correctionTauschProjekteProjekte ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionBenutzerSchueler {0}", parameters.correctionBenutzerSchueler ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionBenutzerSchuelerSchulart {0}", parameters.correctionBenutzerSchuelerSchulart ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionBenutzerSchuelerSchulartKlasse {0}", parameters.correctionBenutzerSchuelerSchulartKlasse ? "$true" : "$false");
            scriptArgs = scriptArgs + string.Format(" -correctionBenutzerSchuelerSchulartKlassenSchueler {0}", parameters.correctionBenutzerSchuelerSchulartKlassenSchueler ? "$true" : "$false");
            // Only the filters come from node text and so need quoting; the flags are always one
            // of the two fixed tokens.
            scriptArgs = scriptArgs + " -filterSchulart " + quoteArgument(parameters.filterSchulart);
            scriptArgs = scriptArgs + " -filterKlasse " + quoteArgument(parameters.filterKlasse);

            return scriptArgs;
        }

        /// <summary>
        /// A null value gives ''. Each plain or typographic single quote is appended twice so it
        /// stays inside the literal, so O'Neil becomes 'O''Neil'.
        /// </summary>
        private static string quoteArgument(string value) {
            StringBuilder quoted = new StringBuilder("'");
            foreach (char c in value ?? "") {
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B') {
                    quoted.Append(c);
                }
                quoted.Append(c);
            }
            quoted.Append('\'');
            return quoted.ToString();
        }

        /// <summary>
        /// The checks run in order and the first match returns. Level counts from zero at the root,
        /// and every rule needs at least level 2, so the Parent chains used here are never null.
        /// </summary>
        private static ScriptParameters parametersForNode(TreeNode node) {
            ScriptParameters parameters = new ScriptParameters();

            // Selecting the Schueler folder itself turns on all four Schueler flags and sets no
            // filter.
            if (node.Level == 2 && node.Name == "D:\\MLData\\Benutzer\\Schueler") {
                parameters.correctionBenutzerSchueler = true;
                parameters.correctionBenutzerSchuelerSchulart = true;
                parameters.correctionBenutzerSchuelerSchulartKlasse = true;
                parameters.correctionBenutzerSchuelerSchulartKlassenSchueler = true;

                return parameters;
            }

            // One level deeper, the node text is a school type: the top-level flag is dropped and
            // the school-type filter is set.
            if (node.Level == 3 && node.Parent.Name == "D:\\MLData\\Benutzer\\Schueler") {
                parameters.correctionBenutzerSchuelerSchulart = true;
                parameters.correctionBenutzerSchuelerSchulartKlasse = true;
                parameters.correctionBenutzerSchuelerSchulartKlassenSchueler = true;
                parameters.filterSchulart = node.Text;

                return parameters;
            }

            // Two levels below Schueler, the parent's text is the school type and the node's text
            // is the class, so both filters are set.
            if (node.Level == 4 && node.Parent.Parent.Name == "D:\\MLData\\Benutzer\\Schueler") {
                parameters.correctionBenutzerSchuelerSchulartKlasse = true;
                parameters.correctionBenutzerSchuelerSchulartKlassenSchueler = true;
                parameters.filterSchulart = node.Parent.Text;
                parameters.filterKlasse = node.Text;

                return parameters;
            }

            // This test must come before the next one. A _Projekte node lying under Tausch would
            // otherwise be treated as a school type.
            if (node.Level == 2 && node.Name == "D:\\MLData\\Tausch\\_Projekte") {
                parameters.correctionTauschProjekte = true;
                parameters.correctionTauschProjekteProjekte = true;

                return parameters;
            }

            if (node.Level == 2 && node.Parent.Name == "D:\\MLData\\Tausch") {
                parameters.correctionTauschSchularten = true;
                parameters.correctionTauschSchulartKlassen = true;
                parameters.correctionTauschSchulartKlassenKlasse = true;
                parameters.correctionTauschSchulartLehrer = true;
                parameters.correctionTauschSchulartSchulweit = true;
                parameters.filterSchulart = node.Text;

                return parameters;
            }

            // Only a child named Klassen is accepted. Its parent's text supplies the school-type
            // filter.
            if (node.Level == 3 && node.Parent.Parent.Name == "D:\\MLData\\Tausch" && node.Text == "Klassen") {
                parameters.correctionTauschSchulartKlassen = true;
                parameters.correctionTauschSchulartKlassenKlasse = true;
                parameters.filterSchulart = node.Parent.Text;

                return parameters;
            }

            // Any other selection, including other children of a school type, ends here.
            throw new Exception(String.Format("Invalid selection - this should not happen! Path: {0}", node.Name));
        }
    }
}
