using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Welvidor.PluginService
{
    /// <summary>
    /// Loads QPD product data and duct or pipe series into the active BelviLix project.
    /// </summary>
    public static class MagiComProjectUtils
    {

        #region "empty belvilix project" handling stuff

        public static void DisablePagiCADProjectFileAccessChecks()
        {
            // Written as 1 to the drawing-level flag, with an empty handle meaning the drawing
            // rather than a part.
            MagiComAttributeUtils.SetPartAtt("", "/dwg/flag/noPrjFileAccessCheck", 1);
        }

        

        #endregion
        /// <summary>
        /// Adds product and its device family to the project.
        /// Throws exception on error.
        /// If you simply pass the qbase_stream, the qbase file will be embedded to this project file.
        /// Do not forget to call DisablePagiCADProjectFileAccessChecks before this.
        /// </summary>
        /// <param name="qbase_file_path">Optional. Mandatory if qbase_stream is null.</param>
        /// <param name="qbase_stream">Optional. Mandatory if qbase_file_path is null.</param>
        /// <param name="class_name">Mandatory. Belvilix QPD Quickproduct Definition type.</param>
        /// <param name="user_code">Customer specific code of QPD device type.</param>
        /// <param name="family_id">Mandatory. Quick prduct Belvilix Family ID.</param>
        /// <param name="product_id">Optional. Quick prduct Belvilix Family Type ID. Give this if you want to make this device specific to family, see other parameters below.</param>
        /// <param name="symbol_gm_model_stream">Optional. Mandatory if product_id is not null. KOSYMBOL_fromthis in HVAC rules.</param>
        /// <param name="symbol_length">Optional. Mandatory if product_id is not null. From BelviLixDOC: Length of symbol is used to convert unitless length end-markers (like KOSYMBOL) to physical units.
        /// 2013-10-25 01:15:01.838 QElectricalSymbol
        ///   object QElectricalSymbol (argument) : The electrical symbol to convert. Must not be null.
        ///   int Length (argument, default is 950) : The length of the wire that is the target of the symbol conversion.
        /// </param>
        /// <param name="symbol_scaling_method">optional: see BelviLix DOC. Supported values 'Origo Uniform Nonuniform'</param>
        /// <exception cref="Exception">ArgumentException, InvalidOperationException</exception>
        private static void AddDeviceToBelviLixProject( string qbase_file_path, Stream qbase_stream, string class_name, string user_code, string family_id, string product_id,
                                                       Stream symbol_gm_model_stream, int symbol_length, string symbol_scaling_method )
        {
            //binvar index number for QuickProductDefintion file
            int qpdi = 0;
            // Binary slot 0 holds the QPD file data, and slot 1 holds the symbol model. Both must
            // be filled before ManageProductData refers to them.
            if ( qbase_stream != null )
            {
                try
                {
                    MagiComAttributeUtils.BinVariableSetData( qpdi, qbase_stream );
                }
                catch ( Exception ex )
                {
                    // A failure while filling the slot is rethrown as ArgumentException. Only the
                    // inner message is kept.
                    throw new ArgumentException("Can't set qbase_stream data to binary variable " + ex.Message);
                }
            }

            int spi = 1;
            if ( symbol_gm_model_stream != null )
            {
                try
                {
                    MagiComAttributeUtils.BinVariableSetData( spi, symbol_gm_model_stream );
                }
                catch ( Exception ex )
                {
                    throw new ArgumentException("Can't set symbol_gm_model_stream data to binary variable " + ex.Message);
                }
            }

            StringBuilder builder = new StringBuilder();
            XmlWriter writer = System.Xml.XmlWriter.Create(builder);
            writer.WriteStartElement("ManageProductData");
            writer.WriteStartElement("Function");
            writer.WriteElementString("Name", "Add");
            writer.WriteEndElement();

            // QPD can carry both Filename and binvar when both are given. If neither is given, the
            // element is left out entirely.
            if ( ( qbase_file_path != null && qbase_file_path.Length > 0 ) || ( qbase_stream != null ) )
            {
                writer.WriteStartElement("QPD");
                if ( !string.IsNullOrEmpty( qbase_file_path ) )
                {
                    writer.WriteElementString( "Filename", qbase_file_path );
                }
                if ( qbase_stream != null )
                {
                    writer.WriteElementString("binvar", qpdi.ToString());
                }
                writer.WriteEndElement();
            }

            writer.WriteStartElement("QPDClass");
            writer.WriteElementString("Name", class_name);
            writer.WriteEndElement();
            writer.WriteElementString("Usercode", user_code);
            writer.WriteElementString("Productfamilykey", family_id);
            // Without a product key, the device is added at family level only.
            if ( !string.IsNullOrEmpty( product_id ) )
            {
                writer.WriteElementString("Productkey", product_id);
            }

            if ( symbol_gm_model_stream != null )
            {
                writer.WriteStartElement( "symbol" );
                writer.WriteStartElement( "Source" );
                writer.WriteStartElement( "gm_model" );
                writer.WriteElementString("binvar", spi.ToString() );
                writer.WriteEndElement(); //end gm_model
                writer.WriteEndElement(); //end Source
                // symbol_length is written as given, including 0 from the overloads that take no
                // symbol. Those overloads never reach this branch, because their stream is null.
                writer.WriteElementString( "Length", symbol_length.ToString() );
                // A null or empty scaling method is sent as "Nonuniform".
                writer.WriteElementString( "ScalingMethod", string.IsNullOrEmpty( symbol_scaling_method ) ? "Nonuniform" : symbol_scaling_method );
                writer.WriteEndElement();
            }

            writer.WriteEndElement();//end ManageProductData

            writer.Flush();
            writer.Close();

            // The slots are freed only after BelviLix has read them in this call. Freeing them
            // earlier would leave the binvar references empty.
            MagiCom.GetInstance().ManageProductData(builder.ToString());

            // Slots are freed in reverse order of filling: the symbol first, then the QPD data.
            if ( symbol_gm_model_stream != null )
            {
                try
                {
                    MagiComAttributeUtils.BinVariableFree( spi );
                }
                catch ( Exception ex )
                {
                    throw new Exception("Can't free symbol_gm_model_stream binary variable " + ex.Message);
                }
            }

            if ( qbase_stream != null )
            {
                try
                {
                    MagiComAttributeUtils.BinVariableFree( qpdi );
                }
                catch ( Exception ex )
                {
                    throw new Exception("Can't free qbase_stream binary variable " + ex.Message);
                }
            }
            
        }
        /// <summary>
        /// See AddDeviceToBelviLixProject, AddDeviceToBelviLixProject for more information.
        /// </summary>
        /// <param name="qbase_file_path"></param>
        /// <param name="class_name"></param>
        /// <param name="user_code"></param>
        /// <param name="family_id"></param>
        /// <param name="product_id"></param>
        public static void AddDeviceToBelviLixProject( string qbase_file_path, string class_name, string user_code, string family_id, string product_id )
        {
            AddDeviceToBelviLixProject( qbase_file_path, null, class_name, user_code, family_id, product_id, null, 0, null );
        }
        /// <summary>
        /// See AddDeviceToBelviLixProject, AddDeviceToBelviLixProject for more information.
        /// </summary>
        /// <param name="qbase_stream"></param>
        /// <param name="class_name"></param>
        /// <param name="user_code"></param>
        /// <param name="family_id"></param>
        /// <param name="product_id"></param>
        public static void AddDeviceToBelviLixProject( Stream qbase_stream, string class_name, string user_code, string family_id, string product_id )
        {
            AddDeviceToBelviLixProject( null, qbase_stream, class_name, user_code, family_id, product_id, null, 0, null );
        }

        /// <summary>
        /// See AddDeviceToBelviLixProject, AddDeviceToBelviLixProject for more information.
        /// </summary>
        /// <param name="qbase_file_path"></param>
        /// <param name="class_name"></param>
        /// <param name="user_code"></param>
        /// <param name="family_id"></param>
        /// <param name="product_id"></param>
        /// <param name="symbol_gm_model_stream"></param>
        /// <param name="symbol_length"></param>
        /// <param name="symbol_scaling_method"></param>
        public static void AddDeviceToBelviLixProject( string qbase_file_path, string class_name, string user_code, string family_id, string product_id,
                                                                             Stream symbol_gm_model_stream, int symbol_length, string symbol_scaling_method )
        {
            AddDeviceToBelviLixProject( qbase_file_path, null, class_name, user_code, family_id, product_id, symbol_gm_model_stream, symbol_length, symbol_scaling_method );
        }
        /// <summary>
        /// See AddDeviceToBelviLixProject, AddDeviceToBelviLixProject for more information.
        /// </summary>
        /// <param name="qbase_stream"></param>
        /// <param name="class_name"></param>
        /// <param name="user_code"></param>
        /// <param name="family_id"></param>
        /// <param name="product_id"></param>
        /// <param name="symbol_gm_model_stream"></param>
        /// <param name="symbol_length"></param>
        /// <param name="symbol_scaling_method"></param>
        public static void AddDeviceToBelviLixProject( Stream qbase_stream, string class_name, string user_code, string family_id, string product_id,
                                                                             Stream symbol_gm_model_stream, int symbol_length, string symbol_scaling_method )
        {
            AddDeviceToBelviLixProject( null, qbase_stream, class_name, user_code, family_id, product_id, symbol_gm_model_stream, symbol_length, symbol_scaling_method );
        }

        /// <summary>
        /// Same slot-0 protocol as AddDeviceToBelviLixProject, but it adds a Serie ID instead of
        /// family and product keys.
        /// </summary>
        private static void AddDuctPipeSerieToBelviLixProject( string qbase_file_path, Stream qbase_stream, string class_name,
                                                              string serie_id)
        {
            //binvar index number for QuickProductDefintion file
            int qpdi = 0;
            if ( qbase_stream != null )
            {
                try
                {
                    MagiComAttributeUtils.BinVariableSetData( qpdi, qbase_stream );
                }
                catch ( Exception ex )
                {
                    throw new ArgumentException("Can't set qbase_stream data to binary variable " + ex.Message);
                }
            }

            StringBuilder builder = new StringBuilder();
            XmlWriter writer = System.Xml.XmlWriter.Create(builder);
            writer.WriteStartElement("ManageProductData");
            writer.WriteStartElement("Function");
            writer.WriteElementString("Name", "Add");
            writer.WriteEndElement();

            if ( ( qbase_file_path != null && qbase_file_path.Length > 0 ) || ( qbase_stream != null ) )
            {
                writer.WriteStartElement("QPD");
                if ( !string.IsNullOrEmpty( qbase_file_path ) )
                {
                    writer.WriteElementString( "Filename", qbase_file_path );
                }
                if ( qbase_stream != null )
                {
                    writer.WriteElementString("binvar", qpdi.ToString());
                }
                writer.WriteEndElement();
            }

            writer.WriteStartElement("QPDClass");
            writer.WriteElementString("Name", class_name);
            writer.WriteEndElement();

            writer.WriteStartElement("Serie");
            writer.WriteElementString("ID", serie_id);
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.Flush();
            writer.Close();

            // The slot is freed only after this call returns successfully.
            MagiCom.GetInstance().ManageProductData(builder.ToString());

            if ( qbase_stream != null )
            {
                try
                {
                    MagiComAttributeUtils.BinVariableFree( qpdi );
                }
                catch ( Exception ex )
                {
                    throw new Exception("Can't free qbase_stream binary variable " + ex.Message);
                }
            }

        }

        public static void AddDuctPipeSerieToBelviLixProject( string qbase_file_path, string class_name, string serie_id )
        {
            AddDuctPipeSerieToBelviLixProject(qbase_file_path, null, class_name, serie_id);
        }

        public static void AddDuctPipeSerieToBelviLixProject( Stream qbase_stream, string class_name, string serie_id )
        {
            AddDuctPipeSerieToBelviLixProject(null, qbase_stream, class_name, serie_id);
        }

    }
}
