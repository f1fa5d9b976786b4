/*
 * Accumulates read and write security levels from one or more security XML nodes and keeps
 * WriteLevel at least as high as ReadLevel; the context text only labels the trace messages.
 */
using System;
using System.Xml;

namespace Obtanix.Sid
{
    internal class SecurityParser
    {
        #region Instance variables

        private readonly string _context;

        #endregion

        #region ctors

        public SecurityParser(string context)
        {
            _context = context;
        }

        #endregion

        /// <summary>
        /// Can be called once per node, and the levels only rise across calls. For example, Read at
        /// 3 sets ReadLevel to 3 and lifts WriteLevel from 0 to 3; Write at 2 then leaves
        /// WriteLevel at 3, and Write at 5 raises it to 5. A missing Level attribute counts as 0,
        /// and a missing or unknown Operation is traced and changes nothing.
        /// </summary>
        public void Parse(XmlNode securityNode)
        {
            string operation = string.Empty;
            int securityLevel = 0;

            foreach (XmlNode securityAttribute in securityNode.Attributes)
            {
                if (securityAttribute.Name.Equals("Operation"))
                {
                    operation = securityAttribute.Value;
                    continue;
                }
                if (securityAttribute.Name.Equals("Level"))
                {
                    securityLevel = System.Xml.XmlConvert.ToInt32(securityAttribute.Value);
                    continue;
                }

                System.Diagnostics.Trace.WriteLine(
                    string.Format("Unexpected security attribute ({0}) in {1} in SID file.", securityAttribute.Name, _context),
                    "SID Parser");
            }

            if (operation.Equals("Read"))
            {
                this.ReadLevel = Math.Max(this.ReadLevel, securityLevel);
                this.WriteLevel = Math.Max(this.ReadLevel, this.WriteLevel);
            }
            else if (operation.Equals("Write"))
            {
                this.WriteLevel = Math.Max(this.WriteLevel, Math.Max(this.ReadLevel, securityLevel));
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("Unsupported Security Operation ({0}) in ({1}) in SID file.", operation, _context), "SID Parser");
            }
        }

        #region Properties

        public int WriteLevel { get; private set; }
        public int ReadLevel { get; private set; }

        #endregion
    }
}
