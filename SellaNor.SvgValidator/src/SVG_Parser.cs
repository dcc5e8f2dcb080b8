using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SellaNor.SvgValidator {
    /// <summary>
    /// Clase encargada de parsear los contenidos SVG, de forma que eliminamos
    /// aquello que no es necesario.
    /// </summary>
    public static class SVG_Parser {

        private const string WIDTH = "640";
        private const string HEIGHT = "480";

        /// <summary>
        /// Método que elimina contenido no deseado en un svg. Utilizaremos
        /// un input de lista de strings:
        /// Dónde cada item en el input es un vector de strings, que indica el comienzo de la búsqueda
        /// y el fin. Eliminaremos TODO el contenido encontrado, iterando desde el inicio
        /// </summary>
        /// <param name="lstComandosRetirar">Listado de comandos a eliminar, el primer item es el 
        /// comienzo del comando a eliminar, el 2º, el final</param>
        /// <param name="svg">Cadena con el contenido SVG</param>
        /// <returns></returns>
        public static string EliminarContenido(List<string[]> lstComandosRetirar, String svg) {
            // Each pair is start marker then end marker. The pairs run in list order, each on the
            // output of the previous one. If any step throws, the pairs already applied stay
            // applied and the rest are skipped.
            try {
                foreach (String[] tag in lstComandosRetirar) {
                    svg = EliminarComando(tag[0], tag[1], svg);
                }
            }catch(Exception e) { }
            return svg;
        }

        /// <summary>
        /// Elimina un contenido, a partir de su número de inicio, y el comando de fin
        /// </summary>
        /// <param name="inicio"></param>
        /// <param name="fin"></param>
        /// <param name="svg"></param>
        /// <returns></returns>
        public static string EliminarComando(string inicio, string fin, string svg) {
            int ini = 0;

            //Iteramos desde el inicio de la cadena hasta encontrar todos los inicios y fines
            while (true) {
                //Buscamos el comando de inicio, y si lo encontramos, buscamos el fin
                ini = svg.IndexOf(inicio, ini);
                // After a removal the search resumes at the same index, because the text that
                // followed the removed span now starts there. Back-to-back blocks are therefore
                // all removed.
                if (ini >= 0) {
                    //El script empieza, buscamos el final
                    int fn = svg.IndexOf(fin, ini + inicio.Length);
                    // A start with no end after it is left in place, and the search moves one
                    // character on. Without that step the same start would be found again forever.
                    if (fn >= 0) {
                        //Hemos encontrado el contenido en el que l inicio es el inicio de script
                        //Y el fin es el final de script, eliminamos todo lo contenido entre estos dos...
                        int longitud = fn - ini + fin.Length;
                        svg = svg.Remove(ini, longitud);
                    } else {
                        //NO hemos encontrado un final de contenido al que hemos localizado, por lo tanto incrementamos el puntero
                        ini++;
                    }
                } else {
                    //A partir de ahora ya no hay más contenido, hemos finalizado y no quedan inicios...
                    break;
                }
            }

            return svg;
        }

        /// <summary>
        /// A veces los SVG contienen tanto los tags <?xml ......> <svg xml...> sin embargo, si
        /// inyectamos este SVG en un HTML5, ya tenemos la cabecera de xml, por lo tanto,
        /// tendremos 2 cabeceras de xml en nuestro código html5.
        /// Si la supresión se lleva a cabo antes de la supresión de scripts, cambio
        /// de formato y eliminación de estilos, el trabajo (coste de rendimiento en el equipo)
        /// es menor, por eso, la supresión de la doble cabecera se realiza antes del resto
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        public static string EliminarDobleCabecera(String svg) {

            /**
             * Primero buscamos todos aquellos nodos de apertura que solamente aparezcan 1 vez
             * Una vez conocidos los nodos, buscamo de nuevo todas las apariciones 
             * totales de cada tag
             */
            String contenido = svg;
            try {
                //Comandos que a buscar para poder eliminar conteido
                List<String[]> comandosEliminar = new List<string[]>();
                comandosEliminar.Add(new String[] { "<svg", ">" });
                comandosEliminar.Add(new String[] { "</svg", ">" });

                // This flag is shared by both marker pairs. Only the very first "<svg ...>" header
                // is kept. Every later "<svg ...>" and every "</svg ...>" are removed.
                Boolean primeraVez = true;
                foreach (String[] comando in comandosEliminar) {
                    int posComienzo = 0;
                    while (posComienzo >= 0 && posComienzo < svg.Length) {
                        posComienzo = svg.IndexOf(comando[0], posComienzo);
                        if (posComienzo >= 0) {
                            int posFin = svg.IndexOf(comando[1], posComienzo + comando[0].Length);
                            if (posFin >= 0) {
                                int diferencia = posFin - posComienzo + comando[1].Length;

                                //Hemos encontrado una coincidencia, comprobamos si todavía no se ha hecho una sustitución
                                if (!primeraVez) {
                                    svg = svg.Remove(posComienzo, diferencia);
                                } else {
                                    primeraVez = false;
                                    posComienzo++;
                                }
                            } else {
                                //No existe el tag de cierre, no necesitamos más iteraciones en el tag de apertura
                                posComienzo++;
                            }
                        }
                    }
                }
                // Every closing tag was removed above, so a single closing tag is appended at the
                // end. For example, "<svg a><svg b>x</svg></svg>" becomes "<svg a>x</svg>".
                svg += "</svg>";
                contenido = svg;
            } catch (Exception e) { }
            // On an exception the input is returned unchanged, not partly edited.
            return contenido;
        }

        /// <summary>
        /// Las cadenas con citas anidadas es necesario corregirlas antes de las funciones
        /// posteriores de estilos
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        public static string FormatearComillas(String svg) {
            return QuitarComillasEnComillas(svg);
        }

        /// <summary>
        /// Función que corrige la errata de comillas anidadas, una por una, puesto que
        /// en los estilos y en las correcciones XML, eliminamos las comillas
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        private static string QuitarComillasEnComillas(string svg) {
            try {
                string cadena_final = svg;
                int pos = 1;
                string fragmento = "";

                //Tamaño del código 
                int posCierreUrl = 1;
                string fragItem = "";
                while (pos != -1) {
                    // Each pass always searches from the start of the string. Progress relies on
                    // the Replace below removing the double quotes, so the pattern no longer
                    // matches.
                    pos = cadena_final.IndexOf("url(\"");
                    if (pos >= 0) {
                        fragmento = cadena_final.Substring(pos);
                        // The fragment runs up to and including the first ")" after the match. For
                        // example, url("#a") becomes url(#a), and every identical occurrence in
                        // the document is replaced at once.
                        posCierreUrl = fragmento.IndexOf(")") + 1;
                        fragmento = fragmento.Substring(0, posCierreUrl);
                        fragItem = fragmento.Replace("\"", "");
                        cadena_final = cadena_final.Replace(fragmento, fragItem);
                    }
                }
                return cadena_final;
            } catch (Exception e) {
                return svg;
            }
        }

        /// <summary>
        /// Método encargado de asegurar que el contenido del SVG se encuentre envuelto
        /// dentro de un grupo (tag g)
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        public static string ComprobarContenedoresYTamanios(String svg) {
            try {
                // Obtenemos todos los atributos del elemento SVG para insertarlos después
                int posCabecera = svg.IndexOf("<svg", 0);
                if (posCabecera >= 0) {
                    int posFinCabecera = svg.IndexOf(">", posCabecera);
                    if (posFinCabecera >= 0) {
                        // The length covers the header up to its ">" plus one more character.
                        int longitud = posFinCabecera - posCabecera + 2;
                        String cabecera = svg.Substring(posCabecera, longitud);

                        svg = svg.Remove(posCabecera, longitud);
                        svg = svg.Insert(posCabecera, cabecera);
                    }
                }

                /**
                 * Es necesario asegurarnos de envolver al SVG con algún contenedor tipo fieldset
                 * de forma que el concatenado de firmas es más sencillo
                 */
                if (posCabecera >= 0) {
                    // This is the first tag after the root header. An existing "<g " or "<g>" is
                    // replaced by a bare "<g>", which drops its attributes. Any other tag gets a
                    // new group opened before it and closed before the last "</svg>".
                    int posFirstLayerOpened = svg.IndexOf("<", posCabecera + 1);
                    string tagLayer = svg.Substring(posFirstLayerOpened, "<g ".Length);
                    if (tagLayer != "<g " && tagLayer != "<g>") {
                        // When no "</svg>" is present, LastIndexOf returns -1. Insert then throws,
                        // and the catch below returns the string with the opening group already
                        // inserted.
                        svg = svg.Insert(posFirstLayerOpened, "<g><title>Layer 1</title>");
                        //Comprobamos si no existe el tag </g> al final del SVG, porque el tag que hemos 
                        //agregado al comienzo sustituye al inexistente 
                        svg = svg.Insert(svg.LastIndexOf("</svg>"), "</g>");
                    } else {
                        svg = svg.Remove(posFirstLayerOpened, svg.IndexOf(">", posFirstLayerOpened) -
                            posFirstLayerOpened + 1);
                        svg = svg.Insert(posFirstLayerOpened, "<g>");
                    }
                }
            } catch (Exception e) { }
            return svg;
        }

        /// <summary>
        /// Elimina el tag de cascading style sheets, nos asegura que los estilos se encuentren
        /// DENTRO de los diversos tags XML, nos ocupamos de quitar los estilos de diversa manera.
        /// Si existe el tag <style >...</style> lo interpretamos completamente, ya que lo podemos
        /// hacer sin demasiado trabajo de ejecución
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        public static string EliminarStyle(String svg) {
            String contenido = svg;
            try {
                //eliminamos el estilo "style=" directamente en líneas
                contenido = ReemplazarStyleEnlinea(contenido);
                //Buscamos todas las apariciones del tag < style > y lo eliminamos
                //Reemplazamos el style TAG (Cascading)
                contenido = ReemplazarStyleTag(contenido);
            } catch (Exception e) { }
            return contenido;
        }

        /// <summary>
        /// Utilizaremos un ReplaceAll de apertura "style" y fin ";" para quitarlo en un 
        /// método aparte, de forma que podemos descomponer la más importante función
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        private static String ReemplazarStyleTag(string svg) {
            String contenido = svg;
            try {
                //Cogemos todo el contenido del tag, sin olvidarnos del CSS u otros elementos DOM
                int posComienzo = contenido.IndexOf("<style");
                int posFin = contenido.IndexOf("</style>");
                if (posComienzo >= 0 && posFin >= 0) {
                    //Tenemos el style tag entre posComienzo y posFin, de forma que queremos sustituirlo
                    //siempre manteniendo el contenido anterior...

                    String etiquetaStyle = contenido.Substring(posComienzo, posFin - posComienzo +
                        "</style>".Length);

                    // Each "." outside braces is taken as the start of a class rule. The next
                    // search begins after the rule's "}", so decimal points inside declarations
                    // such as "0.5" are skipped.
                    int posPunto = etiquetaStyle.IndexOf(".");

                    while (posPunto != -1) {
                        string nuevo_tag = "";

                        //Encontramos un punto, ahora miraremos si el siguiente indexOf contiene
                        //una llave de salida, de forma que el mecanismo más correcto sí podemos
                        //realizarlo
                        int finElemento = etiquetaStyle.IndexOf("}", posPunto);
                        string strCompleto = etiquetaStyle.Substring(posPunto, finElemento - posPunto + 1);

                        // The class name is the text between the dot and "{", trimmed. For
                        // example, ".cls-1 {fill:red}" gives "cls-1" and "fill:red".
                        string nombreClase = strCompleto.Substring(1, strCompleto.IndexOf("{") - 1).Trim();
                        string css = strCompleto.Substring(strCompleto.IndexOf("{") + 1);
                        css = css.Substring(0, css.IndexOf("}"));

                        nuevo_tag = StyleInLineToXml(css);

                        //Podemos buscar todos los elementos del SVG que poseen esa propiedad class, de forma que
                        //podemos sustituir un número más elevado de apariciones... ya que esto era un fallo en el
                        //código, de forma que podría fallar con una buena cantida de ficheros SVG
                        int posSubstClass = contenido.IndexOf("class=\"" + nombreClase + "\"");
                        // A match at index 0 is ignored, because an attribute cannot begin the
                        // document.
                        while (posSubstClass > 0) {
                            contenido = contenido.Insert(posSubstClass, " " + nuevo_tag + " ");
                            posSubstClass = contenido.IndexOf("class=\"" + nombreClase + "\"", posSubstClass + nuevo_tag.Length + 3);
                        }
                        posPunto = etiquetaStyle.IndexOf(".", finElemento + 1);
                    }
                }
            } catch (Exception e) { }
            return contenido;
        }

        /// <summary>
        /// Quitamos aquellas etiquetas directas, puesto que son más sencillas de eliminar.
        /// Utilizaremos el caracter - como identificador de si es una línea html directa, en estilos
        /// ej: font-family:lato
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        private static String ReemplazarStyleEnlinea(string svg) {
            String contenido = svg;
            try {
                //Comenzamos eliminando el inicio del fin
                int posComienzo = 0;
                //El final de la etiqueta
                int posFin = 0;
                //El estilo que hemos encontrado y queremos sustituir
                string style = "";
                //El estilo final, que es el que queremos sustituir en lugar del inicial
                string estiloFinal = "";

                int cifSustituirStt = " style=\"".Length;

                // The match needs a leading space, so only attributes named exactly "style" are
                // affected. The quoted value ends at the next double quote.
                while (contenido.IndexOf(" style=\"") != -1) {
                    posComienzo = contenido.IndexOf(" style=\"");
                    posFin = contenido.IndexOf("\"", posComienzo + cifSustituirStt);
                    style = contenido.Substring(posComienzo + cifSustituirStt,
                        posFin - (posComienzo + cifSustituirStt));

                    estiloFinal = StyleInLineToXml(style);
                    //Eliminamos el estilo y sustituimos por su homólogo del XML
                    contenido = contenido.Remove(posComienzo, posFin - posComienzo + 1);
                    // The whole style="…" text, including its closing quote, is replaced by
                    // separate attributes padded with a space on each side. For example, '
                    // style="fill:red;stroke:none"' becomes '  fill="red" stroke="none"  '.
                    contenido = contenido.Insert(posComienzo, " " + estiloFinal + " ");
                    estiloFinal = "";
                }
            } catch (Exception e) { }
            return contenido;
        }

        /// <summary>
        /// Convierte lo que se encuentra del tag css "style" a un tag válido del SVG
        /// </summary>
        /// <param name="inlineStyle"></param>
        /// <returns></returns>
        private static String StyleInLineToXml(string inlineStyle) {
            //Eliminamos aquellas ocurrencias que hemos remarcado como &quot en la corrección de tags, a modo
            //de formatear el text, pero que en este caso es importante eliminar
            inlineStyle = inlineStyle.Replace("&quot;", "");

            // Parts without ":" are skipped, which covers the empty part left by a trailing ";".
            // Only the text between the first and second colon is kept as the value.
            string[] tags = inlineStyle.Split(';');
            string evalString = "";

            foreach (string tag in tags) {
                if (tag.IndexOf(':') != -1) {
                    string key = tag.Split(':')[0];
                    string value = tag.Split(':')[1];

                    // Properties whose name starts with "-" are dropped. The key is not trimmed,
                    // so a space after ";" stays at the front of the attribute name.
                    if (key[0] != '-') {
                        // Hay algún atributo que es rollo *-alineación... y nos da problemas
                        // en la inserción, de forma que los eliminamos
                        //Si el atributo font-size presenta emV, es necesario sustituirlo por em px
                        if (key.IndexOf("size") > 0 && value.IndexOf("em") > 0) {
                            double newValue = 0;
                            // The last two characters are cut off and the number is read with
                            // a "." decimal point. For example, "1.5em" becomes "18px". On a
                            // parse failure the original value is kept.
                            if (Double.TryParse(value.Substring(0, value.Length - 2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out newValue)) {
                                //Llamamos al convertor de em a px
                                value = EmToPx(newValue) + "px";
                            }
                        }
                        // Each property produces key="value" followed by one space.
                        evalString += key + "=\"" + value + "\" ";
                    }
                }
            }

            return evalString;
        }

        /// <summary>
        /// Sustituimos los valores de em por px, de forma que asignamos 12px por em... en SVG, las dimensiones
        /// del texto se nos escapan y la mejor manera de asignarlo es siempre en píxeles
        /// </summary>
        /// <param name="em"></param>
        /// <returns></returns>
        private static double EmToPx(double em) {
            // One em is fixed at 12 px. For example, 2 em gives 24.
            double singlePx = 12;
            return em * singlePx;
        }

        /// <summary>
        /// Método específico para la firma de los SVGS en face, extrae el contenido de todos
        /// los pids del documento
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        public static List<string> ListarPids(string svg) {
            // The result is null for an empty input or on an exception, and a list, possibly
            // empty, otherwise.
            List<string> lstPids = null;
            try {
                if (svg.Length > 0) {
                    //Finder de los pids en un documento SVG
                    List<string[]> lst = new List<string[]>();
                    lst.Add(new string[] { " pid=\"", "\"" });
                    lst.Add(new string[] { " pids=\"", "\"" });
                    // Three forms are collected: pid="…", pids="…", and text between "[#" and "]".
                    lst.Add(new string[] { "[#", "]" });

                    List<string> contenidoSeccion = BuscarContenido(lst, svg);
                    List<string> contenidoLimpio = new List<string>();

                    //Existen varios tipos de contenidos, por separado. Si el contenido está duplicado
                    //no podemos simplemente agregarlo al Json, de forma que es necesario pre-procesar
                    //el contenido
                    foreach (string itemContSeccion in contenidoSeccion) {
                        // One value may hold several identifiers separated by "|". For example, "a
                        // | b" gives "a" and "b".
                        string[] contenidosSeparados = itemContSeccion.Split('|');
                        //Añadimos a la lista de items más procesados
                        foreach (string contenido in contenidosSeparados) {
                            contenidoLimpio.Add(contenido.Trim());
                        }
                    }

                    // Contenido Limpio tendrá la lista de "pids" del documento Json limpio de pids repetidos
                    // y con el formato exacto para poder ser insertado en el XML del SVG
                    lstPids = contenidoLimpio.Distinct().ToList();
                }
            } catch (Exception e) { }
            return lstPids;
        }

        /// <summary>
        /// Este método está específicamente orientado a buscar contenidos/sub-contenidos del SVG
        /// existen inicios y existen finales.
        /// A diferencia de Elimina_Contenido, este método nos agrega los elementos en un Array, para
        /// poder mostrarlos por pantalla
        /// </summary>
        /// <param name="lstComandosRetirar"></param>
        /// <param name="svg"></param>
        /// <returns></returns>
        private static List<string> BuscarContenido(List<string[]> lstComandosRetirar, String svg) {
            List<string> lstContenido = new List<string>();
            try {
                foreach (String[] tag in lstComandosRetirar) {
                    int ini = 0;

                    //Iteramos desde el inicio de la cadena hasta encontrar todos los inicios y fines
                    while (true) {
                        //Buscamos el comando de inicio, y si lo encontramos, buscamos el fin
                        ini = svg.IndexOf(tag[0], ini);
                        if (ini >= 0) {
                            //El script empieza, buscamos el final
                            int fn = svg.IndexOf(tag[1], ini + tag[0].Length);
                            if (fn >= 0) {
                                //Hemos encontrado el contenido en el que l inicio es el inicio de script
                                //Y el fin es el final de script, lo agregamos a la lista
                                ini += tag[0].Length;
                                int longitud = fn - ini;
                                string nuevoString = svg.Substring(ini, longitud);
                                lstContenido.Add(nuevoString);
                            } else {
                                //NO hemos encontrado un final de contenido al que hemos localizado, por lo tanto incrementamos el puntero
                                ini++;
                            }
                        } else {
                            //A partir de ahora ya no hay más contenido, hemos finalizado y no quedan inicios...
                            break;
                        }
                    }
                }
            } catch (Exception e) { }
            // If any step throws, the matches already found are returned.
            return lstContenido;
        }

        /// <summary>
        /// Método que quita el tag ViewBox del SVG
        /// </summary>
        /// <param name="svg"></param>
        /// <returns></returns>
        public static string Quitar_ViewBox(string svg) {
            string cadena_final = svg;
            try {
                //Viewbox va a tener siempre un patrón específico

                //viewBox[\s]?=[\s]?['\042][\s]?\d+[.]?\d*\s+\d+[.]?\d*\s+\d+[.]?\d*\s+\d+[.]?\d*[\s]?['\042]
                var patt = "viewBox\\s?[=]\\s?['\\042]\\s?\\d+[.]?\\d*\\s+\\d+[.]?\\d*\\s+\\d+[.]?\\d*\\s+\\d+[.]?\\d*\\s?['\\042]";
                var repl = "";
                String contenido = svg;

                cadena_final = Regex.Replace(contenido, patt, repl);

            } catch (Exception e) { }

            return cadena_final;
        }
    }
}
