/*
 * Wraps one XSD element and its document path, and classifies it into the ControlType that decides
 * which report control it gets. The constructor builds the path and full name from the parent path
 * and keeps the first '|'-separated part of the documentation as the caption. It also reads the
 * element's sequence, then picks a type. Simple schema types become Simple. Complex types go
 * through a fixed chain of shape tests on that sequence. One test builds an ElementInfo for the
 * single child, so classification can recurse down the schema.
 */
using System;
using System.Linq;
using System.Xml.Schema;

namespace Xtdd2Xls
{
    public class ElementInfo
    {
        private XmlSchema schema;
        private XmlSchemaElement element;
        private XmlSchemaSequence sequence;
        private string fullName;
        private string xpath;
        
        public XmlSchemaSequence Sequence
        {
            get { return sequence; }
        }
        public XmlSchemaElement Element
        {
            get { return element; }
        }
        public XmlSchema Schema
        {
            get { return schema; }
        }
        public string FullName
        {
            get { return fullName; }
        }
        public string XPath
        {
            get { return xpath; }
        }

        public string TypeName
        {
            get
            {
                return element.SchemaTypeName.Name;
            }
        }

        public string Documentation { get; set; }
        public ControlType Type { get; set; }

        public string Name
        {
            get
            {
                return element.Name;
            }
        }

        public bool IsRequired
        {
            get
            {
                // XSD gives minOccurs a default of 1, so an element without minOccurs counts as
                // required; only minOccurs="0" makes it optional.
                return element.MinOccurs > 0;
            }
        }

        public bool IsMultiple
        {
            get
            {
                // Only the literal "unbounded" counts, so an element with maxOccurs="5" is not
                // treated as repeating.
                return element.MaxOccursString == "unbounded";
            }

        }

        public bool IsFixedValue
        {
            get
            {
                return element.FixedValue != null;
            }
        }

        public string FixedValue
        {
            get
            {
                return element.FixedValue;
            }
        }

        /// <summary>
        /// Child names that must all appear for isComboBoxOrCheckBox to match.
        /// </summary>
        private string[] comboBoxTags = { "Код", "Описание", "Активно" };

        public ElementInfo(XmlSchema schema, XmlSchemaElement element, string xpath)
        {
            this.schema = schema;
            this.element = element;
            this.xpath = XmlElementHelper.GetXPath(xpath, element);
            this.fullName = XmlElementHelper.GetFullName(this.xpath);

            // Must run before the type tests below, because every shape test reads the sequence
            // that FillCommonProperty fills in.
            FillCommonProperty();

            if (element.ElementSchemaType is XmlSchemaSimpleType)
            {
                Type = ControlType.Simple;
                return;
            }

            // An element whose schema type is neither simple nor complex keeps the default Type
            // value.
            if (element.ElementSchemaType is XmlSchemaComplexType)
            {
                FillComplexType();
            }
        }

        /// <summary>
        /// The tests run in a fixed order and the first match wins, so an eight-item sequence
        /// holding all tag names is a combo even if it would also pass the grid test; Page is the
        /// fallback.
        /// </summary>
        private void FillComplexType()
        {
            if (isComboBoxOrCheckBox())
            {
                Type = ControlType.ComboBoxOrCheckBox;
            }
            else if (isGridAddedPage())
            {
                Type = ControlType.GridAddedPage;
            }
            else if (isGrid())
            {
                Type = ControlType.Grid;
            }
            else
            {
                Type = ControlType.Page;
            }
        }

        private bool isComboBoxOrCheckBox()
        {
            // Requires exactly eight items in the sequence; the tag names are then counted among
            // the element items only, and a match needs that count to equal the number of listed
            // names.
            if (sequence == null || sequence.Items.Count != 8)
            {
                return false;
            }

            if (sequence.Items.OfType<XmlSchemaElement>().Where(x => comboBoxTags.Contains(x.Name)).Count() == comboBoxTags.Length)
            {
                return true;
            }

            return false;
        }

        private bool isGridAddedPage()
        {
            // A single child that is itself repeating makes this a grid whose rows are the child's
            // occurrences; the child gets its own ElementInfo, which classifies it as well.
            if (sequence != null && sequence.Items.Count == 1)
            {
                XmlSchemaElement xse = sequence.Items[0] as XmlSchemaElement;
                ElementInfo ei = new ElementInfo(this.schema, xse, this.xpath);
                if (ei.IsMultiple)
                {
                    return true;
                }
            }
            return false;
        }

        private void FillCommonProperty()
        {
            // Keeps only the text before the first '|' as the caption, e.g. "Total|note" gives
            // "Total".
            this.Documentation = XmlElementHelper.GetElementDocumentation(element).Split('|').First();
            sequence = XmlElementHelper.GetElementSequence(element);
        }

        private bool isGrid()
        {
            if (sequence != null && sequence.Items.Count > 1)
            {
                // Splits the first child's name on '_' and takes everything but the last part as a
                // prefix: "Row_1" gives prefix "Row" and number "1". A name without '_', such as
                // "Total", leaves "Total" as the last part, which fails the number test.
                string[] splitted = (sequence.Items[0] as XmlSchemaElement).Name.Split('_');
                string name = string.Join("_", splitted.Take(splitted.Length - 1));
                int num;

                if (!int.TryParse(splitted.Last(), out num))
                {
                    return false;
                }

                // Every element child must start with that prefix, e.g. "Row_1", "Row_2" and
                // "Row_10" make a grid, while one child named "Sum" breaks it.
                if (sequence.Items.OfType<XmlSchemaElement>().Where(x => x.Name.StartsWith(name)).Count() == sequence.Items.OfType<XmlSchemaElement>().Count())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
