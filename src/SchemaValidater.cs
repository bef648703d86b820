using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using taltaVel.ExceptionHandler;

namespace taltaVel.CeeWriter
{
    /// <summary>
    /// Validates the serialized Cee data against a schema file.
    /// </summary>
    public class SchemaValidater : IDisposable
    {
        public bool ValidationPassed
        {
            get { return validationPassed; }
        }
        public List<string> ValidationError
        {
            get { return validationError; }
        }

        /// <summary>
        /// This flag only ever changes from true to false. Reuse the validator and an earlier
        /// failure is still reported.
        /// </summary>
        private bool validationPassed = true;
        private List<string> validationError = new List<string>();

        public void ValidateSchema(object target, string schemaPath)
        {
            string xmlData = string.Empty;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The target is serialized with XmlSerializer exactly as it will be written,
                    // so validation checks the real output.
                    XmlSerializer ceeLogWriter = new XmlSerializer(target.GetType());
                    ceeLogWriter.Serialize(memoryStream, target);
                    xmlData = UTF8Encoding.UTF8.GetString(memoryStream.ToArray());

                    XmlSchemaSet schemaSet = new XmlSchemaSet();
                    // This throws if the schema file is missing or invalid. The catch then marks
                    // validation as failed.
                    schemaSet.Add(null, schemaPath);

                    XmlReaderSettings readerSettings = new XmlReaderSettings
                    {
                        ValidationType = ValidationType.Schema,
                        Schemas = schemaSet
                    };
                    readerSettings.ValidationEventHandler += settings_ValidationEventHandler;

                    // The stream is rewound because Serialize left its position at the end, and
                    // reading from there would see no XML.
                    memoryStream.Position = 0;
                    // start validation
                    using (XmlReader reader = XmlReader.Create(memoryStream, readerSettings))
                    {
                        while (reader.Read()) ;
                    }
                }
            }
            catch (Exception exception)
            {
                validationPassed = false;
                Logger.GetLogHandler().LogInfo(
                    string.Format(
                        "{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}",
                        "Ceement Schema validation Failed! See details below: ",
                        "Exception Message:", exception.Message, "Failed Cee data:", xmlData));
            }
        }

        /// <summary>
        /// Schema errors are collected here instead of thrown, so every error is gathered in one
        /// pass.
        /// </summary>
        void settings_ValidationEventHandler(object sender, ValidationEventArgs args)
        {
            validationPassed = false;
            validationError.Add(args.Message);
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// If true, indicates that this method is being called due to a call to Dispose().
        /// If false, indicates that this method is being called by the finalizer.  Allows us 
        /// to use the same cleanup code in both situations.</param>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    validationError.Clear();
                    // After Dispose, ValidationError returns null.
                    validationError = null;
                }
                disposed = true;
            }
        }

        private bool disposed = false;	// Dispose has been called once

        ~SchemaValidater()
        {
            Dispose(false);
        }
        #endregion

    }
}
