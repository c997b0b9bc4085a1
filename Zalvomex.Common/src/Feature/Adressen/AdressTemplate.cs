/*
 * Each subclass builds its HTML from Model by joining Heading, StandortHtml and
 * AnsprechpartnerHtml. Values pass through Encode, Line adds labels, and Paragraph groups the
 * lines, dropping empty ones.
 */
using System.Net;
using System.Text;

namespace Zalvomex.Common.Feature.Adressen
{
    /// <summary>
    /// Renders an address as a plain HTML fragment. Every value is HTML-encoded, and empty values
    /// are left out.
    /// </summary>
    public abstract class AdressTemplate<T>
    {
        public T Model { get; set; }

        public abstract string GenerateString();

        /// <summary>
        /// Name, street, postcode and town, and the location's own phone numbers.
        /// </summary>
        protected static string StandortHtml(Standort standort)
        {
            // The heading is always emitted, so a null name gives "<h3></h3>", while empty
            // paragraphs vanish.
            return Heading(standort.Name)
                + Paragraph(Encode(standort.Strasse), Join(Encode(standort.Plz), Encode(standort.Ort)))
                + Paragraph(Line("Telefon", standort.Telefon), Line("Mobil", standort.Mobil));
        }

        /// <summary>
        /// The contact person's name and phone numbers; nothing for a missing contact person.
        /// </summary>
        protected static string AnsprechpartnerHtml(Ansprechpartner partner)
        {
            if (partner == null)
            {
                return "";
            }

            return Paragraph(Line("Ansprechpartner", partner.Name), Line("Telefon", partner.Telefon),
                Line("Mobil", partner.Mobil), Line("Telefon geschäftlich", partner.TelefonGeschaeftlich));
        }

        protected static string Heading(string name) => "<h3>" + Encode(name) + "</h3>";

        /// <summary>
        /// Null becomes "", so Paragraph never receives null and its Length check is safe.
        /// </summary>
        private static string Encode(string value) => WebUtility.HtmlEncode(value ?? "");

        /// <summary>
        /// An empty value drops the whole line, label included. The label itself is not encoded.
        /// </summary>
        private static string Line(string label, string value) => string.IsNullOrEmpty(value) ? "" : label + ": " + Encode(value);

        /// <summary>
        /// Trim removes the stray space when one part is empty; for example Plz "12345" with Ort
        /// null gives "12345".
        /// </summary>
        private static string Join(string first, string second) => (first + " " + second).Trim();

        private static string Paragraph(params string[] lines)
        {
            var html = new StringBuilder();
            foreach (var line in lines)
            {
                if (line.Length > 0)
                {
                    // The first non-empty line opens the paragraph and each later one is preceded
                    // by a break; for example ("a", "", "b") gives "<p>a<br/>b</p>".
                    html.Append(html.Length == 0 ? "<p>" : "<br/>").Append(line);
                }
            }

            return html.Length == 0 ? "" : html.Append("</p>").ToString();
        }
    }

    public class BeratungTemplate : AdressTemplate<Beratung>
    {
        /// <summary>
        /// A Beratung has no street part, only its name and its Mitarbeiter. A null Model throws
        /// here.
        /// </summary>
        public override string GenerateString() => Heading(Model.Name) + AnsprechpartnerHtml(Model.Mitarbeiter);
    }

    public class MietstationTemplate : AdressTemplate<Mietstation>
    {
        public override string GenerateString() => StandortHtml(Model) + AnsprechpartnerHtml(Model.FirmenVertreter);
    }

    public class ServiceStuetzpunktTemplate : AdressTemplate<ServiceStuetzpunkt>
    {
        public override string GenerateString() => StandortHtml(Model);
    }

    public class StuetzpunkthaendlerTemplate : AdressTemplate<Stuetzpunkthaendler>
    {
        public override string GenerateString() => StandortHtml(Model) + AnsprechpartnerHtml(Model.FirmenVertreter);
    }
}
