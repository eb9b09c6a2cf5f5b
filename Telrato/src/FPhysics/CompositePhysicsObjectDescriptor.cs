/*
 * Builds the description of a body made of several physics parts from an XML document. Each
 * physicsObject element under objects is combined with its chain of "super" template files, merged
 * and deserialized. Optional physicsJoint elements under joints are deserialized as given. Finally
 * every part finishes loading, and the bounds of all parts give the overall Width and Height. The
 * constructor does these steps in that order, so the sizes are ready once it returns.
 */
using DorneMex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Telrato.FPhysics
{
    public class CompositePhysicsObjectDescriptor
    {
        public List<PhysicsObjectDescriptor> objects;
        public List<PhysicsJointDescriptor> joints;
        public string mainObjectID;

        public float Width { get; private set; }
        public float Height { get; private set; }

        public CompositePhysicsObjectDescriptor(XDocument doc, ResourceLoadFuncs resourceFuncs, string dir)
        {
            // mainObjectID stays null if the root has no such attribute.
            doc.Root.WithAttributes("mainObjectID", attr => { mainObjectID = attr.Value; });

            /*
             * deserialisiere Menge von Objekten
             */
            XmlSerializer objectSerializer = new XmlSerializer(typeof(PhysicsObjectDescriptor));
            objects = new List<PhysicsObjectDescriptor>();
            doc.Root.Element("objects").WithElements("physicsObject", phoEl =>
            {
                // The list holds the element itself first, then its template, then that template's
                // template, and so on.
                var elements = loadWithSuperTypes(phoEl, dir, resourceFuncs);
                var merged = DorneMex.XHelp.MergeElements(elements);
                objects.Add((PhysicsObjectDescriptor)objectSerializer.Deserialize(merged.CreateReader()));
            });

            /*
             * deserialisiere Menge von Gelenken
             */
            XmlSerializer jointSerializer = new XmlSerializer(typeof(PhysicsJointDescriptor));
            joints = new List<PhysicsJointDescriptor>();
            // Joints are optional; without that element the list stays empty.
            if (doc.Root.Element("joints") != null)
            {
                doc.Root.Element("joints").WithElements("physicsJoint", jointEl =>
                {
                    joints.Add((PhysicsJointDescriptor)jointSerializer.Deserialize(jointEl.CreateReader()));
                });
            }

            calculateSizes(resourceFuncs, dir);
        }

        /**
         * Die meisten Objekte sind nicht vollständig, für sie gibt es Vorlagen, möglicherweise ist die Vorlage selbst
         * vollständig oder ist wiederum ein unvollständiges Objekt. Es wird jedenfalls eine Liste von Objekten zurückgegeben,
         * die zu einem Objekt gemerged werden. Die Vorlage bohrt sich zu oberst, was die Priorität der Eigenschaften betrifft --
         * zu unterst ist das ursprüngliche Objekt.
         */
        static IEnumerable<XElement> loadWithSuperTypes(XElement el, string dir, ResourceLoadFuncs resourceFuncs)
        {
            // Each super path is resolved against the directory of the file that names it, and the
            // next level uses the template file's own directory. For example, dir "objs" with
            // super "base/crate.xml" loads "objs/base/crate.xml", and that file's own super is
            // resolved against "objs/base".
            List<XElement> result = new List<XElement>();

            result.Add(el);

            XAttribute superAttr = el.Attribute("super");
            if (superAttr != null)
            {
                string superPath = StringHelp.AppendPath(dir, superAttr.Value);			
                System.IO.Stream stream = resourceFuncs.LoadStream(superPath);
                XElement superXEl = XDocument.Load(stream).Root;
               
                IEnumerable<XElement> furtherResults = loadWithSuperTypes(superXEl, StringHelp.GetDirectory(superPath), resourceFuncs);

                return result.Concat(furtherResults);
            }
			else
			{
				return result;
			}
        }

        void calculateSizes(ResourceLoadFuncs resourceFuncs, string dir)
        {
            foreach (PhysicsObjectDescriptor po in objects)
            {
                // Parts finish loading before their Width and Height are read below.
                po.FinishLoading(resourceFuncs, dir);
            }

            //Boundary des gesamte Körpers
            float minx = float.MaxValue;
            float maxx = float.MinValue;
            float miny = float.MaxValue;
            float maxy = float.MinValue;
            // The result is the box around all part rectangles centered on their offsets. For
            // example, a 20 by 10 part at (0, 0) spans x from -10 to 10 and a 10 by 10 part at
            // (30, 0) spans 25 to 35, so Width is 45 and Height is 10. With no objects the start
            // values remain, and both sizes become negative infinity.
            foreach( PhysicsObjectDescriptor po in objects)
            {
                float partMinx = po.offset.x - po.Width / 2;
                float partMaxx = po.offset.x + po.Width / 2;
                float partMiny = po.offset.y - po.Height / 2;
                float partMaxy = po.offset.y + po.Height / 2;

                minx = Math.Min(partMinx, minx);
                maxx = Math.Max(partMaxx, maxx);
                miny = Math.Min(partMiny, miny);
                maxy = Math.Max(partMaxy, maxy);
            }
            Width = maxx - minx;
            Height = maxy - miny;
        }
    }
}
