/*
 * Keeps one static message dictionary per locale and returns the text for a key from the active
 * locale. Fill sets the locale and populates all four dictionaries, so GetMsg returns "Unknown
 * Key" until Fill has run. Because Fill uses Add, calling it a second time throws
 * ArgumentException on the first duplicate key.
 */
using System.Collections.Generic;

public static class Multilingual
{
    static Dictionary<string, string> en_US = new Dictionary<string, string>();
    static Dictionary<string, string> es_ES = new Dictionary<string, string>();
    static Dictionary<string, string> pt_PT = new Dictionary<string, string>();
    static Dictionary<string, string> nl_NL = new Dictionary<string, string>();


    /// <summary>
    /// Compared against hyphenated codes such as "es-ES" in GetMsg, not against the underscored
    /// field names.
    /// </summary>
    public static string current_dict = "en-US";

    public static string GetMsg(string key)
    {
        string msg = string.Empty;
        // The try block turns a KeyNotFoundException from any dictionary into the fallback text.
        try
        {
            switch(current_dict)
            {
                case "es-ES":
                    {
                        msg = es_ES[key];
                        break;
                    }
                case "pt-PT":
                    {
                        msg = pt_PT[key];
                        break;
                    }
                case "nl-NL":
                    {
                        msg = nl_NL[key];
                        break;
                    }
                // Handles "en-US" and every unrecognised code, so a value like "fr-FR" reads from
                // en_US.
                default:
                    {
                        msg = en_US[key];
                        break;
                    }
            }
        }
        catch
        {
            // For example, current_dict "nl-NL" with key "skip" reaches here, because nl_NL has no
            // "skip" entry.
            msg = "Unknown Key";
        }

        return msg;
    }

    public static void Fill(string dict)
    {
        // Setting the locale here means no separate selection call is needed before lookups.
        current_dict = dict;

        en_US.Add("last_scores", "High scores");
        en_US.Add("points", "points");
        en_US.Add("feeling_msg", "How did you feel?");
        en_US.Add("skip", "Skip");
        en_US.Add("done", "Done!");
        en_US.Add("next", "Next");
        en_US.Add("coins_message", "Collect coins!");
        en_US.Add("redGem_message", "Collect red gems!");
        en_US.Add("greenGem_message", "Collect green gems!");

        es_ES.Add("last_scores", "Mejores puntuaciones");
        es_ES.Add("points", "puntos");
        es_ES.Add("feeling_msg", "¿Cómo te has sentido?");
        es_ES.Add("skip", "Omitir");
        es_ES.Add("done", "Hecho!");
        es_ES.Add("next", "Siguiente");
        es_ES.Add("coins_message", "¡Recoge monedas!");
        es_ES.Add("redGem_message", "¡Recoge gemas rojas!");
        es_ES.Add("greenGem_message", "¡Recoge gemas verdes!");


        pt_PT.Add("last_scores", "Pontuações altas");
        pt_PT.Add("points", "pontos");
        pt_PT.Add("feeling_msg", "Como você se sentiu?");
        pt_PT.Add("skip", "Pular");
        pt_PT.Add("done", "Feito!");
        pt_PT.Add("next", "Próximo");
        pt_PT.Add("coins_message", "Recolhe moedas!");
        pt_PT.Add("redGem_message", "Recolhe gemas vermelhas!");
        pt_PT.Add("greenGem_message", "Recolhe gemas verdes!");


        // The Dutch dictionary holds only "points". Every other key returns "Unknown Key" rather
        // than falling back to English.
        nl_NL.Add("points", "punten");
    }
}
