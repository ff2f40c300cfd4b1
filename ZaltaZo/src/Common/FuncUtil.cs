/*
 * Static string helpers for file names, character validation, search normalization, hyperlink
 * extraction and country checks. GetDescriptionToLower is the shared normalizer: it lowercases,
 * strips common accents, turns hyphens and underscores into spaces, and drops punctuation.
 * GetDescriptionToLowerList and the country lookup both depend on it, so changing it changes what
 * they match. GetCountries builds a list of names in three languages, which ValidateCountry
 * normalizes once and caches in a static field. ListFilesToDelete relies on HasExtensionZip to
 * decide whether a folder group's photo value is one archive or a comma-separated list of names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaltaZo.Common
{
    public static class FuncUtil
    {
        /// <summary>
        /// Checks the last four characters without regard to case. "Pack.ZIP" and ".zip" return
        /// true, while "zip" (under four characters) and "a.zipx" return false.
        /// </summary>
        public static bool HasExtensionZip(string nameFile)
        {
            if (string.IsNullOrEmpty(nameFile) || nameFile.Length < 4)
            {
                return false;
            }
            
            if (nameFile.Substring(nameFile.Length - 4).ToLower() == ".zip")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the names of stored files for a group using only the photo value. Groups that are
        /// not folders, and folder groups whose value ends in .zip, return the value itself as the
        /// only name. Other folder groups treat the value as a comma-separated list and prefix each
        /// name with the group key and "__". For example, keyGroup "k1" with photoGroup
        /// "a.pdf,,b.png" gives "k1__a.pdf" and "k1__b.png".
        /// </summary>
        public static List<string> ListFilesToDelete(string idTypeGroup, string keyGroup, string photoGroup)
        {
            List<string> listFiles = new List<string>();
            // A null or empty photo value means there are no files, so an empty list is returned
            // whatever the group type.
            if (string.IsNullOrEmpty(photoGroup))
            {
                return listFiles;
            }

            // Si no es distribucion
            if (idTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
            {
                listFiles.Add(photoGroup);
                return listFiles;
            }

            // Si es distribucion y es un zip
            if (HasExtensionZip(photoGroup))
            {
                listFiles.Add(photoGroup);
                return listFiles;
            }

            // Si son varios archivos
            string[] allNames = photoGroup.Split(',');
            foreach (string oneName in allNames)
            {
                // Empty pieces from doubled or trailing commas are skipped. Names are not trimmed,
                // so "a, b" produces "k1__ b".
                if (!string.IsNullOrEmpty(oneName))
                {
                    listFiles.Add(keyGroup + "__" + oneName);
                }
            }
            return listFiles;
        }

        /// <summary>
        /// Null or empty text passes. Otherwise every character must be a Unicode letter, a digit
        /// or a dot, so spaces, hyphens and underscores fail. For example, "v1.2" returns true and
        /// "v 1" returns false.
        /// </summary>
        public static bool HasOnlyLettersAndNumbersAndDot(string text, bool widthoutAccent)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            char[] allCharacter = text.ToCharArray();
            // Each character is first checked for letter, digit or dot. When widthoutAccent is
            // true, it is also checked against the listed lowercase accented vowels. Uppercase
            // accented vowels and letters such as 'ñ' are not in that list and still pass, so with
            // the flag set "café" fails but "CAFÉ" passes.
            for (int i = 0; i < allCharacter.Length; i++)
            {
                if (!char.IsLetterOrDigit(allCharacter[i]) && (allCharacter[i] != '.'))
                {
                    return false;
                }

                // Si no se admite el acento
                if ((widthoutAccent) && ("áéíóúàèìòùâêîôûäëïöü".Contains(allCharacter[i])))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true at the first Unicode letter it finds. Null or empty text returns false.
        /// </summary>
        public static bool HasAnyLetter(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            char[] allCharacter = text.ToCharArray();
            foreach (char oneCharacter in allCharacter)
            {
                if (char.IsLetter(oneCharacter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// char.IsNumber accepts any Unicode numeric character, not just 0-9, so superscripts such
        /// as '²' and fractions such as '½' count. Null or empty text returns false.
        /// </summary>
        public static bool HasAnyNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            char[] allCharacter = text.ToCharArray();
            foreach (char oneCharacter in allCharacter)
            {
                if (char.IsNumber(oneCharacter))
                {
                    return true;
                }
            }
            return false;
        }

        // Separadas por un espacio
        public static List<string> GetDescriptionToLowerList(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return new List<string>();
            }
            string normalized = GetDescriptionToLower(description);
            // Text made up only of dropped characters, such as "!!", normalizes to empty. It
            // returns an empty list here instead of a list holding one empty entry.
            if (string.IsNullOrEmpty(normalized))
            {
                return new List<string>();
            }
            // Splits on single spaces, so entries can be empty wherever normalization leaves two
            // spaces together or a leading space. For example, "a . b" becomes "a  b" and splits
            // into "a", "", "b", and "-x" becomes " x", which gives "" and "x".
            return normalized.Split(' ').ToList();
        }

        /// <summary>
        /// Extension method that turns a description into a comparable search key. Trim runs before
        /// hyphens and underscores become spaces, so those characters at the edges leave spaces at
        /// the edges. For example, "  Côte-d'Ivoire " becomes "côte-d'ivoire", then
        /// "cote-d'ivoire", then "cote d'ivoire", and finally "cote divoire" once the apostrophe is
        /// dropped.
        /// </summary>
        public static string GetDescriptionToLower(this string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return string.Empty;
            }
            // sin acertos y en minuscula
            string resultado = description.Trim().ToLower()
                .Replace('á', 'a').Replace('é', 'e').Replace('í', 'i').Replace('ó', 'o').Replace('ú', 'u');
            // Lowercasing happens first, so uppercase accented vowels such as 'É' are mapped as
            // well. Only a, e, i, o and u with acute, grave, circumflex or diaeresis marks are
            // mapped; letters such as 'ñ' and 'ç' are kept as they are.
            resultado = resultado
                .Replace('à', 'a').Replace('è', 'e').Replace('ì', 'i').Replace('ò', 'o').Replace('ù', 'u');
            resultado = resultado
                .Replace('â', 'a').Replace('ê', 'e').Replace('î', 'i').Replace('ô', 'o').Replace('û', 'u');
            resultado = resultado.
                Replace('ä', 'a').Replace('ë', 'e').Replace('ï', 'i').Replace('ö', 'o').Replace('ü', 'u');
            // Guiones por espacios
            resultado = resultado.Replace('-', ' ').Replace('_', ' ');
            // Quito espacios sobrantes
            resultado = resultado.Replace("    ", " ").Replace("   ", " ").Replace("  ", " ");
            // Reviso letra por letra
            string finalResult = string.Empty;
            // Each replacement above makes one pass, so not every run of spaces ends up as one:
            // eleven spaces end as two. Characters dropped in this loop can also leave two spaces
            // side by side. The loop keeps only letters, digits and whitespace, so tabs and line
            // breaks survive while punctuation is removed.
            char[] allCharacter = resultado.ToCharArray();
            foreach (char oneCharacter in allCharacter)
            {
                if (char.IsLetterOrDigit(oneCharacter) || char.IsWhiteSpace(oneCharacter))
                {
                    finalResult += oneCharacter.ToString();
                }
            }
            return finalResult;
        }

        public static bool HasHyperlink(string textToEvaluate)
        {
            if (string.IsNullOrEmpty(textToEvaluate) || textToEvaluate.Length < 7)
            {
                return false;
            }
            string nonAccentToEvaluate = textToEvaluate.ToLower().Trim();
            if (nonAccentToEvaluate.Contains("http://") || nonAccentToEvaluate.Contains("https://"))
            {
                return true;
            }
            return false;
        }

        public static string GetHyperlink(string textToEvaluate)
        {
            if (string.IsNullOrEmpty(textToEvaluate) || textToEvaluate.Length < 7)
            {
                return string.Empty;
            }
            // Positions found in this lowercased copy are used to cut the original text, so the
            // returned link keeps its own casing.
            string nonAccentToEvaluate = textToEvaluate.ToLower();
            int posiHttp = nonAccentToEvaluate.IndexOf("http://");
            if (posiHttp >= 0)
            {
                // substring(posicion(desde donde quiero el substring)).pocisión(del nuevo substring donde comienza).substring()
                int posiEndHttp = nonAccentToEvaluate.Substring(posiHttp).IndexOf(" ");
                int posiEndLine = nonAccentToEvaluate.Substring(posiHttp).IndexOf(Environment.NewLine);
                // A newline that comes before the first space, or one found when there is no
                // space, becomes the end position. Environment.NewLine is "\r\n" on Windows and
                // "\n" elsewhere, so a line break in the other style does not end the link.
                if (posiEndLine > 0 && (posiEndHttp <= 0 || posiEndLine < posiEndHttp)) { posiEndHttp = posiEndLine; }
                if (posiEndHttp > 0)
                {
                    return textToEvaluate.Substring(posiHttp, posiEndHttp);
                }
                posiEndHttp = nonAccentToEvaluate.Substring(posiHttp).IndexOf(Environment.NewLine);
                if (posiEndHttp > 0)
                {
                    return textToEvaluate.Substring(posiHttp, posiEndHttp);
                }
                return textToEvaluate.Substring(posiHttp);
            }
            posiHttp = nonAccentToEvaluate.IndexOf("https://");
            if (posiHttp >= 0)
            {
                int posiEndHttp = textToEvaluate.Substring(posiHttp).IndexOf(" ");
                int posiEndLine = nonAccentToEvaluate.Substring(posiHttp).IndexOf(Environment.NewLine);
                if (posiEndLine > 0 && (posiEndHttp <= 0 || posiEndLine < posiEndHttp)) { posiEndHttp = posiEndLine; }
                if (posiEndHttp > 0)
                {
                    return textToEvaluate.Substring(posiHttp, posiEndHttp);
                }
                posiEndHttp = nonAccentToEvaluate.Substring(posiHttp).IndexOf(Environment.NewLine);
                if (posiEndHttp > 0)
                {
                    return textToEvaluate.Substring(posiHttp, posiEndHttp);
                }
                return textToEvaluate.Substring(posiHttp);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the lookup list for ValidateCountry. Names are added in groups of three, giving a
        /// country's English, French and Spanish forms, and repeated forms stay in the list as
        /// duplicates.
        /// </summary>
        private static List<string> GetCountries()
        {
            List<string> listResultTemp = new List<string>();
            listResultTemp.Add("Afghanistan"); listResultTemp.Add("Afganistán"); listResultTemp.Add("Afghanistan");
            listResultTemp.Add("Albania"); listResultTemp.Add("Albanie"); listResultTemp.Add("Albania");
            listResultTemp.Add("Algeria"); listResultTemp.Add("Algérie"); listResultTemp.Add("Argelia");
            listResultTemp.Add("Andorra"); listResultTemp.Add("Andorre"); listResultTemp.Add("Andorra");
            listResultTemp.Add("Angola"); listResultTemp.Add("Angola"); listResultTemp.Add("Angola");
            listResultTemp.Add("Argentina"); listResultTemp.Add("Argentine"); listResultTemp.Add("Argentina");
            listResultTemp.Add("Armenia"); listResultTemp.Add("Arménie"); listResultTemp.Add("Armenia");
            listResultTemp.Add("Australia"); listResultTemp.Add("Australie"); listResultTemp.Add("Australia");
            listResultTemp.Add("Austria"); listResultTemp.Add("Autriche"); listResultTemp.Add("Austria");
            listResultTemp.Add("Azerbaijan"); listResultTemp.Add("Azerbaïdjan"); listResultTemp.Add("Azerbaiyán");
            listResultTemp.Add("Bahamas"); listResultTemp.Add("Bahamas"); listResultTemp.Add("Bahamas");
            listResultTemp.Add("Bahrain"); listResultTemp.Add("Bahreïn"); listResultTemp.Add("Baréin");
            listResultTemp.Add("Bangladesh"); listResultTemp.Add("Bangladesh"); listResultTemp.Add("Bangladés");
            listResultTemp.Add("Barbados"); listResultTemp.Add("Barbade"); listResultTemp.Add("Barbados");
            listResultTemp.Add("Belarus"); listResultTemp.Add("Biélorussie"); listResultTemp.Add("Bielorrusia");
            listResultTemp.Add("Belgium"); listResultTemp.Add("Belgique"); listResultTemp.Add("Bélgica");
            listResultTemp.Add("Belize"); listResultTemp.Add("Belize"); listResultTemp.Add("Belice");
            listResultTemp.Add("Benin"); listResultTemp.Add("Bénin"); listResultTemp.Add("Benín");
            listResultTemp.Add("Bhutan"); listResultTemp.Add("Bhoutan"); listResultTemp.Add("Bután");
            listResultTemp.Add("Bolivia"); listResultTemp.Add("Bolivie"); listResultTemp.Add("Bolivia");
            listResultTemp.Add("Bosnia and Herzegovina"); listResultTemp.Add("Bosnie-Herzégovine");
            listResultTemp.Add("Bosnia y Herzegovina");
            listResultTemp.Add("Botswana"); listResultTemp.Add("Botswana"); listResultTemp.Add("Botsuana");
            listResultTemp.Add("Brazil"); listResultTemp.Add("Brésil"); listResultTemp.Add("Brasil");
            listResultTemp.Add("Brunei"); listResultTemp.Add("Brunei"); listResultTemp.Add("Brunéi");
            listResultTemp.Add("Bulgaria"); listResultTemp.Add("Bulgarie"); listResultTemp.Add("Bulgaria");
            listResultTemp.Add("Burkina Faso"); listResultTemp.Add("Burkina Faso"); listResultTemp.Add("Burkina Faso");
            listResultTemp.Add("Burundi"); listResultTemp.Add("Burundi"); listResultTemp.Add("Burundi");
            listResultTemp.Add("Cabo Verde"); listResultTemp.Add("Cap-Vert"); listResultTemp.Add("Cabo Verde");
            listResultTemp.Add("Cambodia"); listResultTemp.Add("Cambodge"); listResultTemp.Add("Camboya");
            listResultTemp.Add("Cameroon"); listResultTemp.Add("Cameroun"); listResultTemp.Add("Camerún");
            listResultTemp.Add("Canada"); listResultTemp.Add("Canada"); listResultTemp.Add("Canadá");
            listResultTemp.Add("Central African Republic"); listResultTemp.Add("République centrafricaine");
            listResultTemp.Add("República Centroafricana");
            listResultTemp.Add("Chad"); listResultTemp.Add("Tchad"); listResultTemp.Add("Chad");
            listResultTemp.Add("Chile"); listResultTemp.Add("Chili"); listResultTemp.Add("Chile");
            listResultTemp.Add("China"); listResultTemp.Add("Chine"); listResultTemp.Add("China");
            listResultTemp.Add("Colombia"); listResultTemp.Add("Colombie"); listResultTemp.Add("Colombia");
            listResultTemp.Add("Comoros"); listResultTemp.Add("Comores"); listResultTemp.Add("Comoras");
            listResultTemp.Add("Congo"); listResultTemp.Add("Congo"); listResultTemp.Add("Congo");
            listResultTemp.Add("Costa Rica"); listResultTemp.Add("Costa Rica"); listResultTemp.Add("Costa Rica");
            listResultTemp.Add("Croatia"); listResultTemp.Add("Croatie"); listResultTemp.Add("Croacia");
            listResultTemp.Add("Cuba"); listResultTemp.Add("Cuba"); listResultTemp.Add("Cuba");
            listResultTemp.Add("Cyprus"); listResultTemp.Add("Chypre"); listResultTemp.Add("Chipre");
            listResultTemp.Add("Czech Republic"); listResultTemp.Add("République tchèque");
            listResultTemp.Add("República Checa");
            listResultTemp.Add("Denmark"); listResultTemp.Add("Danemark"); listResultTemp.Add("Dinamarca");
            listResultTemp.Add("Djibouti"); listResultTemp.Add("Djibouti"); listResultTemp.Add("Yibuti");
            listResultTemp.Add("Dominica"); listResultTemp.Add("Dominique"); listResultTemp.Add("Dominica");
            listResultTemp.Add("Dominican Republic"); listResultTemp.Add("République dominicaine");
            listResultTemp.Add("República Dominicana");
            listResultTemp.Add("Ecuador"); listResultTemp.Add("Équateur"); listResultTemp.Add("Ecuador");
            listResultTemp.Add("Egypt"); listResultTemp.Add("Égypte"); listResultTemp.Add("Egipto");
            listResultTemp.Add("El Salvador"); listResultTemp.Add("Salvador"); listResultTemp.Add("El Salvador");
            listResultTemp.Add("Equatorial Guinea"); listResultTemp.Add("Guinée équatoriale");
            listResultTemp.Add("Guinea Ecuatorial");
            listResultTemp.Add("Eritrea"); listResultTemp.Add("Érythrée"); listResultTemp.Add("Eritrea");
            listResultTemp.Add("Estonia"); listResultTemp.Add("Estonie"); listResultTemp.Add("Estonia");
            listResultTemp.Add("Eswatini"); listResultTemp.Add("Eswatini"); listResultTemp.Add("Esuatini");
            listResultTemp.Add("Ethiopia"); listResultTemp.Add("Éthiopie"); listResultTemp.Add("Etiopía");
            listResultTemp.Add("Fiji"); listResultTemp.Add("Fidji"); listResultTemp.Add("Fiyi");
            listResultTemp.Add("Finland"); listResultTemp.Add("Finlande"); listResultTemp.Add("Finlandia");
            listResultTemp.Add("France"); listResultTemp.Add("France"); listResultTemp.Add("Francia");
            listResultTemp.Add("Gabon"); listResultTemp.Add("Gabon"); listResultTemp.Add("Gabón");
            listResultTemp.Add("Gambia"); listResultTemp.Add("Gambie"); listResultTemp.Add("Gambia");
            listResultTemp.Add("Georgia"); listResultTemp.Add("Géorgie"); listResultTemp.Add("Georgia");
            listResultTemp.Add("Germany"); listResultTemp.Add("Allemagne"); listResultTemp.Add("Alemania");
            listResultTemp.Add("Ghana"); listResultTemp.Add("Ghana"); listResultTemp.Add("Ghana");
            listResultTemp.Add("Greece"); listResultTemp.Add("Grèce"); listResultTemp.Add("Grecia");
            listResultTemp.Add("Grenada"); listResultTemp.Add("Grenade"); listResultTemp.Add("Granada");
            listResultTemp.Add("Guatemala"); listResultTemp.Add("Guatemala"); listResultTemp.Add("Guatemala");
            listResultTemp.Add("Guinea"); listResultTemp.Add("Guinée"); listResultTemp.Add("Guinea");
            listResultTemp.Add("Guinea-Bissau"); listResultTemp.Add("Guinée-Bissau"); listResultTemp.Add("Guinea-Bisáu");
            listResultTemp.Add("Guyana"); listResultTemp.Add("Guyana"); listResultTemp.Add("Guyana");
            listResultTemp.Add("Haiti"); listResultTemp.Add("Haïti"); listResultTemp.Add("Haití");
            listResultTemp.Add("Honduras"); listResultTemp.Add("Honduras"); listResultTemp.Add("Honduras");
            listResultTemp.Add("Hungary"); listResultTemp.Add("Hongrie"); listResultTemp.Add("Hungría");
            listResultTemp.Add("Iceland"); listResultTemp.Add("Islande"); listResultTemp.Add("Islandia");
            listResultTemp.Add("India"); listResultTemp.Add("Inde"); listResultTemp.Add("India");
            listResultTemp.Add("Indonesia"); listResultTemp.Add("Indonésie"); listResultTemp.Add("Indonesia");
            listResultTemp.Add("Iran"); listResultTemp.Add("Iran"); listResultTemp.Add("Irán");
            listResultTemp.Add("Iraq"); listResultTemp.Add("Irak"); listResultTemp.Add("Iraq");
            listResultTemp.Add("Ireland"); listResultTemp.Add("Irlande"); listResultTemp.Add("Irlanda");
            listResultTemp.Add("Israel"); listResultTemp.Add("Israël"); listResultTemp.Add("Israel");
            listResultTemp.Add("Italy"); listResultTemp.Add("Italie"); listResultTemp.Add("Italia");
            listResultTemp.Add("Jamaica"); listResultTemp.Add("Jamaïque"); listResultTemp.Add("Jamaica");
            listResultTemp.Add("Japan"); listResultTemp.Add("Japon"); listResultTemp.Add("Japón");
            listResultTemp.Add("Jordan"); listResultTemp.Add("Jordanie"); listResultTemp.Add("Jordania");
            listResultTemp.Add("Kazakhstan"); listResultTemp.Add("Kazakhstan"); listResultTemp.Add("Kazajistán");
            listResultTemp.Add("Kenya"); listResultTemp.Add("Kenya"); listResultTemp.Add("Kenia");
            listResultTemp.Add("Kiribati"); listResultTemp.Add("Kiribati"); listResultTemp.Add("Kiribati");
            listResultTemp.Add("Kuwait"); listResultTemp.Add("Koweït"); listResultTemp.Add("Kuwait");
            listResultTemp.Add("Kyrgyzstan"); listResultTemp.Add("Kirghizistan"); listResultTemp.Add("Kirguistán");
            listResultTemp.Add("Laos"); listResultTemp.Add("Laos"); listResultTemp.Add("Laos");
            listResultTemp.Add("Latvia"); listResultTemp.Add("Lettonie"); listResultTemp.Add("Letonia");
            listResultTemp.Add("Lebanon"); listResultTemp.Add("Liban"); listResultTemp.Add("Líbano");
            listResultTemp.Add("Lesotho"); listResultTemp.Add("Lesotho"); listResultTemp.Add("Lesoto");
            listResultTemp.Add("Liberia"); listResultTemp.Add("Libéria"); listResultTemp.Add("Liberia");
            listResultTemp.Add("Libya"); listResultTemp.Add("Libye"); listResultTemp.Add("Libia");
            listResultTemp.Add("Liechtenstein"); listResultTemp.Add("Liechtenstein"); listResultTemp.Add("Liechtenstein");
            listResultTemp.Add("Lithuania"); listResultTemp.Add("Lituanie"); listResultTemp.Add("Lituania");
            listResultTemp.Add("Luxembourg"); listResultTemp.Add("Luxembourg"); listResultTemp.Add("Luxemburgo");
            listResultTemp.Add("Madagascar"); listResultTemp.Add("Madagascar"); listResultTemp.Add("Madagascar");
            listResultTemp.Add("Malawi"); listResultTemp.Add("Malawi"); listResultTemp.Add("Malaui");
            listResultTemp.Add("Malaysia"); listResultTemp.Add("Malaisie"); listResultTemp.Add("Malasia");
            listResultTemp.Add("Maldives"); listResultTemp.Add("Maldives"); listResultTemp.Add("Maldivas");
            listResultTemp.Add("Mali"); listResultTemp.Add("Mali"); listResultTemp.Add("Mali");
            listResultTemp.Add("Malta"); listResultTemp.Add("Malte"); listResultTemp.Add("Malta");
            listResultTemp.Add("Marshall Islands"); listResultTemp.Add("Îles Marshall"); listResultTemp.Add("Islas Marshall");
            listResultTemp.Add("Mauritania"); listResultTemp.Add("Mauritanie"); listResultTemp.Add("Mauritania");
            listResultTemp.Add("Mauritius"); listResultTemp.Add("Maurice"); listResultTemp.Add("Mauricio");
            listResultTemp.Add("Mexico"); listResultTemp.Add("Mexique"); listResultTemp.Add("México");
            listResultTemp.Add("Micronesia"); listResultTemp.Add("Micronésie"); listResultTemp.Add("Micronesia");
            listResultTemp.Add("Moldova"); listResultTemp.Add("Moldavie"); listResultTemp.Add("Moldavia");
            listResultTemp.Add("Monaco"); listResultTemp.Add("Monaco"); listResultTemp.Add("Mónaco");
            listResultTemp.Add("Mongolia"); listResultTemp.Add("Mongolie"); listResultTemp.Add("Mongolia");
            listResultTemp.Add("Montenegro"); listResultTemp.Add("Monténégro"); listResultTemp.Add("Montenegro");
            listResultTemp.Add("Morocco"); listResultTemp.Add("Maroc"); listResultTemp.Add("Marruecos");
            listResultTemp.Add("Mozambique"); listResultTemp.Add("Mozambique"); listResultTemp.Add("Mozambique");
            listResultTemp.Add("Myanmar"); listResultTemp.Add("Myanmar"); listResultTemp.Add("Myanmar");
            listResultTemp.Add("Namibia"); listResultTemp.Add("Namibie"); listResultTemp.Add("Namibia");
            listResultTemp.Add("Nauru"); listResultTemp.Add("Nauru"); listResultTemp.Add("Nauru");
            listResultTemp.Add("Nepal"); listResultTemp.Add("Népal"); listResultTemp.Add("Nepal");
            listResultTemp.Add("Netherlands"); listResultTemp.Add("Pays-Bas"); listResultTemp.Add("Países Bajos");
            listResultTemp.Add("New Zealand"); listResultTemp.Add("Nouvelle-Zélande"); listResultTemp.Add("Nueva Zelanda");
            listResultTemp.Add("Nicaragua"); listResultTemp.Add("Nicaragua"); listResultTemp.Add("Nicaragua");
            listResultTemp.Add("Niger"); listResultTemp.Add("Niger"); listResultTemp.Add("Níger");
            listResultTemp.Add("Nigeria"); listResultTemp.Add("Nigéria"); listResultTemp.Add("Nigeria");
            listResultTemp.Add("North Korea"); listResultTemp.Add("Corée du Nord"); listResultTemp.Add("Corea del Norte");
            listResultTemp.Add("North Macedonia"); listResultTemp.Add("Macédoine du Nord"); listResultTemp.Add("Macedonia del Norte");
            listResultTemp.Add("Norway"); listResultTemp.Add("Norvège"); listResultTemp.Add("Noruega");
            listResultTemp.Add("Oman"); listResultTemp.Add("Oman"); listResultTemp.Add("Omán");
            listResultTemp.Add("Pakistan"); listResultTemp.Add("Pakistan"); listResultTemp.Add("Pakistán");
            listResultTemp.Add("Palau"); listResultTemp.Add("Palaos"); listResultTemp.Add("Palaos");
            listResultTemp.Add("Palestine"); listResultTemp.Add("Palestine"); listResultTemp.Add("Palestina");
            listResultTemp.Add("Panama"); listResultTemp.Add("Panama"); listResultTemp.Add("Panamá");
            listResultTemp.Add("Papua New Guinea"); listResultTemp.Add("Papouasie-Nouvelle-Guinée"); listResultTemp.Add("Papúa Nueva Guinea");
            listResultTemp.Add("Paraguay"); listResultTemp.Add("Paraguay"); listResultTemp.Add("Paraguay");
            listResultTemp.Add("Peru"); listResultTemp.Add("Pérou"); listResultTemp.Add("Perú");
            listResultTemp.Add("Philippines"); listResultTemp.Add("Philippines"); listResultTemp.Add("Filipinas");
            listResultTemp.Add("Poland"); listResultTemp.Add("Pologne"); listResultTemp.Add("Polonia");
            listResultTemp.Add("Portugal"); listResultTemp.Add("Portugal"); listResultTemp.Add("Portugal");
            listResultTemp.Add("Qatar"); listResultTemp.Add("Qatar"); listResultTemp.Add("Catar");
            listResultTemp.Add("Romania"); listResultTemp.Add("Roumanie"); listResultTemp.Add("Rumania");
            listResultTemp.Add("Russia"); listResultTemp.Add("Russie"); listResultTemp.Add("Rusia");
            listResultTemp.Add("Rwanda"); listResultTemp.Add("Rwanda"); listResultTemp.Add("Ruanda");
            listResultTemp.Add("Saint Kitts and Nevis"); listResultTemp.Add("Saint-Christophe-et-Niévès");
            listResultTemp.Add("San Cristóbal y Nieves");
            listResultTemp.Add("Saint Lucia"); listResultTemp.Add("Sainte-Lucie"); listResultTemp.Add("Santa Lucía");
            listResultTemp.Add("Saint Vincent and the Grenadines"); listResultTemp.Add("Saint-Vincent-et-les-Grenadines");
            listResultTemp.Add("San Vicente y las Granadinas");
            listResultTemp.Add("Samoa"); listResultTemp.Add("Samoa"); listResultTemp.Add("Samoa");
            listResultTemp.Add("San Marino"); listResultTemp.Add("Saint-Marin"); listResultTemp.Add("San Marino");
            listResultTemp.Add("Sao Tome and Principe"); listResultTemp.Add("Sao Tomé-et-Principe"); listResultTemp.Add("Santo Tomé y Príncipe");
            listResultTemp.Add("Saudi Arabia"); listResultTemp.Add("Arabie saoudite"); listResultTemp.Add("Arabia Saudita");
            listResultTemp.Add("Senegal"); listResultTemp.Add("Sénégal"); listResultTemp.Add("Senegal");
            listResultTemp.Add("Serbia"); listResultTemp.Add("Serbie"); listResultTemp.Add("Serbia");
            listResultTemp.Add("Seychelles"); listResultTemp.Add("Seychelles"); listResultTemp.Add("Seychelles");
            listResultTemp.Add("Sierra Leone"); listResultTemp.Add("Sierra Leone"); listResultTemp.Add("Sierra Leona");
            listResultTemp.Add("Singapore"); listResultTemp.Add("Singapour"); listResultTemp.Add("Singapur");
            listResultTemp.Add("Slovakia"); listResultTemp.Add("Slovaquie"); listResultTemp.Add("Eslovaquia");
            listResultTemp.Add("Slovenia"); listResultTemp.Add("Slovénie"); listResultTemp.Add("Eslovenia");
            listResultTemp.Add("Solomon Islands"); listResultTemp.Add("Îles Salomon"); listResultTemp.Add("Islas Salomón");
            listResultTemp.Add("Somalia"); listResultTemp.Add("Somalie"); listResultTemp.Add("Somalia");
            listResultTemp.Add("South Africa"); listResultTemp.Add("Afrique du Sud"); listResultTemp.Add("Sudáfrica");
            listResultTemp.Add("South Korea"); listResultTemp.Add("Corée du Sud"); listResultTemp.Add("Corea del Sur");
            listResultTemp.Add("South Sudan"); listResultTemp.Add("Soudan du Sud"); listResultTemp.Add("Sudán del Sur");
            listResultTemp.Add("Spain"); listResultTemp.Add("Espagne"); listResultTemp.Add("España");
            listResultTemp.Add("Sri Lanka"); listResultTemp.Add("Sri Lanka"); listResultTemp.Add("Sri Lanka");
            listResultTemp.Add("Sudan"); listResultTemp.Add("Soudan"); listResultTemp.Add("Sudán");
            listResultTemp.Add("Suriname"); listResultTemp.Add("Suriname"); listResultTemp.Add("Surinam");
            listResultTemp.Add("Sweden"); listResultTemp.Add("Suède"); listResultTemp.Add("Suecia");
            listResultTemp.Add("Switzerland"); listResultTemp.Add("Suisse"); listResultTemp.Add("Suiza");
            listResultTemp.Add("Syria"); listResultTemp.Add("Syrie"); listResultTemp.Add("Siria");
            listResultTemp.Add("Taiwan"); listResultTemp.Add("Taïwan"); listResultTemp.Add("Taiwán");
            listResultTemp.Add("Tajikistan"); listResultTemp.Add("Tadjikistan"); listResultTemp.Add("Tayikistán");
            listResultTemp.Add("Tanzania"); listResultTemp.Add("Tanzanie"); listResultTemp.Add("Tanzania");
            listResultTemp.Add("Thailand"); listResultTemp.Add("Thaïlande"); listResultTemp.Add("Tailandia");
            listResultTemp.Add("Timor-Leste"); listResultTemp.Add("Timor oriental"); listResultTemp.Add("Timor-Leste");
            listResultTemp.Add("Togo"); listResultTemp.Add("Togo"); listResultTemp.Add("Togo");
            listResultTemp.Add("Tonga"); listResultTemp.Add("Tonga"); listResultTemp.Add("Tonga");
            listResultTemp.Add("Trinidad and Tobago"); listResultTemp.Add("Trinité-et-Tobago"); listResultTemp.Add("Trinidad y Tobago");
            listResultTemp.Add("Tunisia"); listResultTemp.Add("Tunisie"); listResultTemp.Add("Túnez");
            listResultTemp.Add("Turkey"); listResultTemp.Add("Turquie"); listResultTemp.Add("Turquía");
            listResultTemp.Add("Turkmenistan"); listResultTemp.Add("Turkménistan"); listResultTemp.Add("Turkmenistán");
            listResultTemp.Add("Tuvalu"); listResultTemp.Add("Tuvalu"); listResultTemp.Add("Tuvalu");
            listResultTemp.Add("Uganda"); listResultTemp.Add("Ouganda"); listResultTemp.Add("Uganda");
            listResultTemp.Add("Ukraine"); listResultTemp.Add("Ukraine"); listResultTemp.Add("Ucrania");
            listResultTemp.Add("United Arab Emirates"); listResultTemp.Add("Émirats arabes unis"); listResultTemp.Add("Emiratos Árabes Unidos");
            listResultTemp.Add("United Kingdom"); listResultTemp.Add("Royaume-Uni"); listResultTemp.Add("Reino Unido");
            listResultTemp.Add("United States"); listResultTemp.Add("États-Unis"); listResultTemp.Add("Estados Unidos");
            listResultTemp.Add("Uruguay"); listResultTemp.Add("Uruguay"); listResultTemp.Add("Uruguay");
            listResultTemp.Add("Uzbekistan"); listResultTemp.Add("Ouzbékistan"); listResultTemp.Add("Uzbekistán");
            listResultTemp.Add("Vanuatu"); listResultTemp.Add("Vanuatu"); listResultTemp.Add("Vanuatu");
            listResultTemp.Add("Vatican City"); listResultTemp.Add("Vatican"); listResultTemp.Add("Ciudad del Vaticano");
            listResultTemp.Add("Venezuela"); listResultTemp.Add("Venezuela"); listResultTemp.Add("Venezuela");
            listResultTemp.Add("Vietnam"); listResultTemp.Add("Viêt Nam"); listResultTemp.Add("Vietnam");
            listResultTemp.Add("Yemen"); listResultTemp.Add("Yémen"); listResultTemp.Add("Yemen");
            listResultTemp.Add("Zambia"); listResultTemp.Add("Zambie"); listResultTemp.Add("Zambia");
            listResultTemp.Add("Zimbabwe"); listResultTemp.Add("Zimbabwe"); listResultTemp.Add("Zimbabue");
            // convertidos a igualar
            List<string> listResult = new List<string>();
            // Each name is normalized with GetDescriptionToLower so it can be compared with
            // normalized input. For example, "Émirats arabes unis" is stored as "emirats arabes
            // unis" and "Guinée-Bissau" as "guinee bissau".
            foreach (string oneResult in listResultTemp)
            {
                string convertResult = GetDescriptionToLower(oneResult);
                listResult.Add(convertResult);
            }
            return listResult;
        }

        /// <summary>
        /// This field stays null until the first ValidateCountry call fills it, and every later
        /// call reuses the same list.
        /// </summary>
        private static List<string> _countries;
        /// <summary>
        /// Normalizes the input the same way as the list and looks for an exact match. "
        /// united-states " and "ESPAÑA" both match, while a partial name such as "Korea" does not.
        /// Null or empty input normalizes to empty and matches nothing.
        /// </summary>
        public static bool ValidateCountry(string country)
        {
            if (_countries == null)
            {
                _countries = GetCountries();
            }
            string toFind = GetDescriptionToLower(country);
            return _countries.Contains(toFind);
        }
    }
}
