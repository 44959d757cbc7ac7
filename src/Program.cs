/*
 * Converts polar positions in a Transformice map XML file to cartesian ones. Main takes one file
 * path, loads it, and computes X and Y for each S and O element that holds CX, CY, D and R. It
 * then swaps those attributes in and saves a copy. Bad arguments, an unreadable file, an
 * unparsable number or a failed save set one shared error flag, which stops the save and prints an
 * error message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace PrineLin
{
    class Program
    {
        static void Main(string[] args)
        {
            // Running with no arguments shows the help text instead of failing on args[0].
            if (args.Length == 0)
                args = new string[] { "/?" };

            bool error = false;

            // Only one argument is accepted, either /? or a path; two or more only print the error
            // message.
            if (args.Length > 1)
            {
                error = true;
            }
            else if (args[0] == "/?")
            {
                Console.WriteLine("Converts any grounds and objects in a Transformice map that are specified via polar coordinates to cartesian coordinates.");
                Console.WriteLine("The Attributes that are needed for a polar definition are:");
                Console.WriteLine("CX: Center X");
                Console.WriteLine("CY: Center Y");
                Console.WriteLine("D: Distance");
                Console.WriteLine("R: Rotation");
                Console.WriteLine();
                Console.WriteLine("The program will calculate the values and replace these attributes with X & Y, all other attributes remain unaffected.");
                Console.WriteLine();
            }
            else if (File.Exists(args[0]))
            {
                // Number of decimals kept in X and Y; -1 turns rounding off.
                int precision = 2;
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(args[0]);
                }
                catch (Exception e)
                {
                    // An unloadable file leaves error set, so no element is touched and nothing is
                    // saved.
                    error = true;
                }
                if (!error)
                {
                    XmlNodeList grounds = doc.GetElementsByTagName("S");
                    XmlNodeList objects = doc.GetElementsByTagName("O");
                    List<XmlNodeList> elementLists = new List<XmlNodeList>();
                    elementLists.Add(grounds);
                    elementLists.Add(objects);
                    foreach (XmlNodeList elements in elementLists)
                    {
                        foreach (XmlNode element in elements)
                        {
                            try
                            {
                                // All four values are parsed before any attribute is removed, so a
                                // failing element keeps its original attributes. A missing
                                // attribute makes GetNamedItem return null, and the last catch
                                // swallows the resulting exception, leaving that element
                                // unchanged.
                                double cx = double.Parse(element.Attributes.GetNamedItem("CX").Value, CultureInfo.InvariantCulture);
                                double cy = double.Parse(element.Attributes.GetNamedItem("CY").Value, CultureInfo.InvariantCulture);
                                double distance = double.Parse(element.Attributes.GetNamedItem("D").Value, CultureInfo.InvariantCulture);
                                double rot = double.Parse(element.Attributes.GetNamedItem("R").Value, CultureInfo.InvariantCulture);
                                // R in degrees becomes the angle 90 - R, and Y is negated for a
                                // downward axis, so R = 0 points up and R = 90 points right.
                                // Example: CX=100, CY=100, D=50, R=90 gives x = 150, y = 100; with
                                // R=0 it gives x = 100, y = 50.
                                double x = cx + (distance * Math.Cos((-rot + 90) * (Math.PI / 180)));
                                double y = cy + -(distance * Math.Sin((-rot + 90) * (Math.PI / 180)));

                                if (precision != -1)
                                {
                                    // Rounding also removes tiny floating errors, such as cos 90°
                                    // being slightly above zero; midpoints round to even by
                                    // default.
                                    x = Math.Round(x, precision);
                                    y = Math.Round(y, precision);
                                }

                                element.Attributes.RemoveNamedItem("CX");
                                element.Attributes.RemoveNamedItem("CY");
                                element.Attributes.RemoveNamedItem("D");
                                element.Attributes.RemoveNamedItem("R");
                                XmlAttribute xAtt = doc.CreateAttribute("X");
                                XmlAttribute yAtt = doc.CreateAttribute("Y");

                                xAtt.Value = x.ToString(CultureInfo.InvariantCulture);
                                yAtt.Value = y.ToString(CultureInfo.InvariantCulture);

                                // Prepending Y and then X makes X the first attribute and Y the
                                // second.
                                element.Attributes.Prepend(yAtt);
                                element.Attributes.Prepend(xAtt);
                            }
                            catch (FormatException)
                            {
                                // A polar attribute that is present but holds no valid number
                                // is an error, unlike a missing one.
                                error = true;
                            }
                            catch (Exception e)
                            {

                            }
                        }
                    }
                    try
                    {
                        // ChangeExtension replaces only the last extension, so "map.xml" is saved
                        // as "map.conv.xml" beside the input file.
                        // A map with an invalid number is not saved.
                        if (!error)
                        {
                            doc.Save(Path.ChangeExtension(args[0], "conv.xml"));
                            Console.WriteLine("Done Converting.");
                        }
                    }
                    catch (Exception e)
                    {
                        error = true;
                    }
                }
            }
            else
            {
                // A path naming no existing file is an error.
                error = true;
            }

            if (error)
                Console.WriteLine("An error occurred.");

            Console.WriteLine("Press any key to exit.");
            // The key wait runs on every path, including errors and help.
            Console.ReadKey(true);
            Console.WriteLine("Exiting. . . ");
        }
    }
}
