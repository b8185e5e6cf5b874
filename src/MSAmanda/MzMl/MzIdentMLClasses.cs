namespace MSAmanda.MzMl {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class AnalysisCollectionType {
        
        private System.Collections.Generic.List<SpectrumIdentificationType> spectrumIdentificationField;
        
        private ProteinDetectionType proteinDetectionField;
        
        [System.Xml.Serialization.XmlElementAttribute("SpectrumIdentification")]
        public System.Collections.Generic.List<SpectrumIdentificationType> SpectrumIdentification {
            get {
                return this.spectrumIdentificationField;
            }
            set {
                this.spectrumIdentificationField = value;
            }
        }
        
        public ProteinDetectionType ProteinDetection {
            get {
                return this.proteinDetectionField;
            }
            set {
                this.proteinDetectionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SequenceCollectionType {
        
        private System.Collections.Generic.List<DBSequenceType> dBSequenceField;
        
        private System.Collections.Generic.List<PeptideType> peptideField;
        
        private System.Collections.Generic.List<PeptideEvidenceType> peptideEvidenceField;
        
        [System.Xml.Serialization.XmlElementAttribute("DBSequence")]
        public System.Collections.Generic.List<DBSequenceType> DBSequence {
            get {
                return this.dBSequenceField;
            }
            set {
                this.dBSequenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Peptide")]
        public System.Collections.Generic.List<PeptideType> Peptide {
            get {
                return this.peptideField;
            }
            set {
                this.peptideField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PeptideEvidence")]
        public System.Collections.Generic.List<PeptideEvidenceType> PeptideEvidence {
            get {
                return this.peptideEvidenceField;
            }
            set {
                this.peptideEvidenceField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    [System.Xml.Serialization.XmlRootAttribute("MzIdentML", Namespace="http://psidev.info/psi/pi/mzIdentML/1.2", IsNullable=false)]
    public class MzIdentMLType {
        
        private System.Collections.Generic.List<cvType> cvListField;
        
        private System.Collections.Generic.List<AnalysisSoftwareType> analysisSoftwareListField;
        
        private SequenceCollectionType sequenceCollectionField;
        
        private AnalysisCollectionType analysisCollectionField;
        
        private AnalysisProtocolCollectionType analysisProtocolCollectionField;
        
        private DataCollectionType dataCollectionField;
        
        private string idField;
        
        private System.DateTime creationDateField;
        
        private bool creationDateSpecifiedField;
        
        private string versionField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("cv", IsNullable=false)]
        public System.Collections.Generic.List<cvType> cvList {
            get {
                return this.cvListField;
            }
            set {
                this.cvListField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("AnalysisSoftware", IsNullable=false)]
        public System.Collections.Generic.List<AnalysisSoftwareType> AnalysisSoftwareList {
            get {
                return this.analysisSoftwareListField;
            }
            set {
                this.analysisSoftwareListField = value;
            }
        }
        
        public SequenceCollectionType SequenceCollection {
            get {
                return this.sequenceCollectionField;
            }
            set {
                this.sequenceCollectionField = value;
            }
        }
        
        public AnalysisCollectionType AnalysisCollection {
            get {
                return this.analysisCollectionField;
            }
            set {
                this.analysisCollectionField = value;
            }
        }
        
        public AnalysisProtocolCollectionType AnalysisProtocolCollection {
            get {
                return this.analysisProtocolCollectionField;
            }
            set {
                this.analysisProtocolCollectionField = value;
            }
        }
        
        public DataCollectionType DataCollection {
            get {
                return this.dataCollectionField;
            }
            set {
                this.dataCollectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="dateTime")]
        public System.DateTime creationDate {
            get {
                return this.creationDateField;
            }
            set {
                this.creationDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool creationDateSpecified {
            get {
                return this.creationDateSpecifiedField;
            }
            set {
                this.creationDateSpecifiedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <summary>
        /// Writes the document as indented XML, so that each empty collection stands on a line
        /// of its own.
        /// </summary>
        public void SaveXML(string path) {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(MzIdentMLType));
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings { Indent = true };
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(path, settings)) {
                serializer.Serialize(writer, this);
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class cvType {
        
        private string fullNameField;
        
        private string versionField;
        
        private string uriField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string uri {
            get {
                return this.uriField;
            }
            set {
                this.uriField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class AnalysisSoftwareType {
        
        private ParamType softwareNameField;
        
        private string idField;
        
        private string versionField;
        
        private string uriField;
        
        public ParamType SoftwareName {
            get {
                return this.softwareNameField;
            }
            set {
                this.softwareNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string uri {
            get {
                return this.uriField;
            }
            set {
                this.uriField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UserParamType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CVParamType))]
    public abstract class AbstractParamType {
        
        private string nameField;
        
        private string valueField;
        
        private string unitAccessionField;
        
        private string unitCvRefField;
        
        private string unitNameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string unitAccession {
            get {
                return this.unitAccessionField;
            }
            set {
                this.unitAccessionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string unitCvRef {
            get {
                return this.unitCvRefField;
            }
            set {
                this.unitCvRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string unitName {
            get {
                return this.unitNameField;
            }
            set {
                this.unitNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class CVParamType : AbstractParamType {
        
        private string cvRefField;
        
        private string accessionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string cvRef {
            get {
                return this.cvRefField;
            }
            set {
                this.cvRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string accession {
            get {
                return this.accessionField;
            }
            set {
                this.accessionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class UserParamType : AbstractParamType {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class ParamType {
        
        private AbstractParamType itemField;
        
        [System.Xml.Serialization.XmlElementAttribute("cvParam", typeof(CVParamType))]
        [System.Xml.Serialization.XmlElementAttribute("userParam", typeof(UserParamType))]
        public AbstractParamType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class ParamListType {
        
        private System.Collections.Generic.List<AbstractParamType> itemsField;
        
        [System.Xml.Serialization.XmlElementAttribute("cvParam", typeof(CVParamType))]
        [System.Xml.Serialization.XmlElementAttribute("userParam", typeof(UserParamType))]
        public System.Collections.Generic.List<AbstractParamType> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class DataCollectionType {
        
        private InputsType inputsField;
        
        private AnalysisDataType analysisDataField;
        
        public InputsType Inputs {
            get {
                return this.inputsField;
            }
            set {
                this.inputsField = value;
            }
        }
        
        public AnalysisDataType AnalysisData {
            get {
                return this.analysisDataField;
            }
            set {
                this.analysisDataField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class InputsType {
        
        private System.Collections.Generic.List<SearchDatabaseType> searchDatabaseField;
        
        private System.Collections.Generic.List<SpectraDataType> spectraDataField;
        
        [System.Xml.Serialization.XmlElementAttribute("SearchDatabase")]
        public System.Collections.Generic.List<SearchDatabaseType> SearchDatabase {
            get {
                return this.searchDatabaseField;
            }
            set {
                this.searchDatabaseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SpectraData")]
        public System.Collections.Generic.List<SpectraDataType> SpectraData {
            get {
                return this.spectraDataField;
            }
            set {
                this.spectraDataField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SearchDatabaseType {
        
        private FileFormatType fileFormatField;
        
        private ParamType databaseNameField;
        
        private System.Collections.Generic.List<CVParamType> cvParamField;
        
        private string locationField;
        
        private string idField;
        
        public FileFormatType FileFormat {
            get {
                return this.fileFormatField;
            }
            set {
                this.fileFormatField = value;
            }
        }
        
        public ParamType DatabaseName {
            get {
                return this.databaseNameField;
            }
            set {
                this.databaseNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("cvParam")]
        public System.Collections.Generic.List<CVParamType> cvParam {
            get {
                return this.cvParamField;
            }
            set {
                this.cvParamField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SpectraDataType {
        
        private FileFormatType fileFormatField;
        
        private SpectrumIDFormatType spectrumIDFormatField;
        
        private string locationField;
        
        private string idField;
        
        public FileFormatType FileFormat {
            get {
                return this.fileFormatField;
            }
            set {
                this.fileFormatField = value;
            }
        }
        
        public SpectrumIDFormatType SpectrumIDFormat {
            get {
                return this.spectrumIDFormatField;
            }
            set {
                this.spectrumIDFormatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class FileFormatType {
        
        private CVParamType cvParamField;
        
        public CVParamType cvParam {
            get {
                return this.cvParamField;
            }
            set {
                this.cvParamField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SpectrumIDFormatType {
        
        private CVParamType cvParamField;
        
        public CVParamType cvParam {
            get {
                return this.cvParamField;
            }
            set {
                this.cvParamField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class AnalysisDataType {
        
        private System.Collections.Generic.List<SpectrumIdentificationListType> spectrumIdentificationListField;
        
        [System.Xml.Serialization.XmlElementAttribute("SpectrumIdentificationList")]
        public System.Collections.Generic.List<SpectrumIdentificationListType> SpectrumIdentificationList {
            get {
                return this.spectrumIdentificationListField;
            }
            set {
                this.spectrumIdentificationListField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SpectrumIdentificationListType {
        
        private System.Collections.Generic.List<SpectrumIdentificationResultType> spectrumIdentificationResultField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute("SpectrumIdentificationResult")]
        public System.Collections.Generic.List<SpectrumIdentificationResultType> SpectrumIdentificationResult {
            get {
                return this.spectrumIdentificationResultField;
            }
            set {
                this.spectrumIdentificationResultField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SpectrumIdentificationResultType {
        
        private System.Collections.Generic.List<SpectrumIdentificationItemType> spectrumIdentificationItemField;
        
        private System.Collections.Generic.List<CVParamType> cvParamField;
        
        private string idField;
        
        private string nameField;
        
        private string spectrumIDField;
        
        private string spectraData_refField;
        
        [System.Xml.Serialization.XmlElementAttribute("SpectrumIdentificationItem")]
        public System.Collections.Generic.List<SpectrumIdentificationItemType> SpectrumIdentificationItem {
            get {
                return this.spectrumIdentificationItemField;
            }
            set {
                this.spectrumIdentificationItemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("cvParam")]
        public System.Collections.Generic.List<CVParamType> cvParam {
            get {
                return this.cvParamField;
            }
            set {
                this.cvParamField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string spectrumID {
            get {
                return this.spectrumIDField;
            }
            set {
                this.spectrumIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string spectraData_ref {
            get {
                return this.spectraData_refField;
            }
            set {
                this.spectraData_refField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SpectrumIdentificationItemType {
        
        private System.Collections.Generic.List<PeptideEvidenceRefType> peptideEvidenceRefField;
        
        private System.Collections.Generic.List<CVParamType> cvParamField;
        
        private string idField;
        
        private double calculatedMassToChargeField;
        
        private bool calculatedMassToChargeSpecifiedField;
        
        private int chargeStateField;
        
        private double experimentalMassToChargeField;
        
        private string peptide_refField;
        
        private int rankField;
        
        private bool passThresholdField;
        
        [System.Xml.Serialization.XmlElementAttribute("PeptideEvidenceRef")]
        public System.Collections.Generic.List<PeptideEvidenceRefType> PeptideEvidenceRef {
            get {
                return this.peptideEvidenceRefField;
            }
            set {
                this.peptideEvidenceRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("cvParam")]
        public System.Collections.Generic.List<CVParamType> cvParam {
            get {
                return this.cvParamField;
            }
            set {
                this.cvParamField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double calculatedMassToCharge {
            get {
                return this.calculatedMassToChargeField;
            }
            set {
                this.calculatedMassToChargeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool calculatedMassToChargeSpecified {
            get {
                return this.calculatedMassToChargeSpecifiedField;
            }
            set {
                this.calculatedMassToChargeSpecifiedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int chargeState {
            get {
                return this.chargeStateField;
            }
            set {
                this.chargeStateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double experimentalMassToCharge {
            get {
                return this.experimentalMassToChargeField;
            }
            set {
                this.experimentalMassToChargeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string peptide_ref {
            get {
                return this.peptide_refField;
            }
            set {
                this.peptide_refField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int rank {
            get {
                return this.rankField;
            }
            set {
                this.rankField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool passThreshold {
            get {
                return this.passThresholdField;
            }
            set {
                this.passThresholdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class PeptideEvidenceRefType {
        
        private string peptideEvidence_refField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string peptideEvidence_ref {
            get {
                return this.peptideEvidence_refField;
            }
            set {
                this.peptideEvidence_refField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class PeptideType {
        
        private string peptideSequenceField;
        
        private System.Collections.Generic.List<ModificationType> modificationField;
        
        private string idField;
        
        public string PeptideSequence {
            get {
                return this.peptideSequenceField;
            }
            set {
                this.peptideSequenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Modification")]
        public System.Collections.Generic.List<ModificationType> Modification {
            get {
                return this.modificationField;
            }
            set {
                this.modificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class ModificationType {
        
        private System.Collections.Generic.List<CVParamType> cvParamField;
        
        private int locationField;
        
        private bool locationSpecifiedField;
        
        private string[] residuesField;
        
        private double monoisotopicMassDeltaField;
        
        private bool monoisotopicMassDeltaSpecifiedField;
        
        [System.Xml.Serialization.XmlElementAttribute("cvParam")]
        public System.Collections.Generic.List<CVParamType> cvParam {
            get {
                return this.cvParamField;
            }
            set {
                this.cvParamField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool locationSpecified {
            get {
                return this.locationSpecifiedField;
            }
            set {
                this.locationSpecifiedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string[] residues {
            get {
                return this.residuesField;
            }
            set {
                this.residuesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double monoisotopicMassDelta {
            get {
                return this.monoisotopicMassDeltaField;
            }
            set {
                this.monoisotopicMassDeltaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool monoisotopicMassDeltaSpecified {
            get {
                return this.monoisotopicMassDeltaSpecifiedField;
            }
            set {
                this.monoisotopicMassDeltaSpecifiedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class PeptideEvidenceType {
        
        private string idField;
        
        private string dBSequence_refField;
        
        private string peptide_refField;
        
        private bool isDecoyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string dBSequence_ref {
            get {
                return this.dBSequence_refField;
            }
            set {
                this.dBSequence_refField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string peptide_ref {
            get {
                return this.peptide_refField;
            }
            set {
                this.peptide_refField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool isDecoy {
            get {
                return this.isDecoyField;
            }
            set {
                this.isDecoyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class DBSequenceType {
        
        private string seqField;
        
        private System.Collections.Generic.List<CVParamType> cvParamField;
        
        private string idField;
        
        private string accessionField;
        
        private string searchDatabase_refField;
        
        public string Seq {
            get {
                return this.seqField;
            }
            set {
                this.seqField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("cvParam")]
        public System.Collections.Generic.List<CVParamType> cvParam {
            get {
                return this.cvParamField;
            }
            set {
                this.cvParamField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string accession {
            get {
                return this.accessionField;
            }
            set {
                this.accessionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string searchDatabase_ref {
            get {
                return this.searchDatabase_refField;
            }
            set {
                this.searchDatabase_refField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class AnalysisProtocolCollectionType {
        
        private System.Collections.Generic.List<SpectrumIdentificationProtocolType> spectrumIdentificationProtocolField;
        
        [System.Xml.Serialization.XmlElementAttribute("SpectrumIdentificationProtocol")]
        public System.Collections.Generic.List<SpectrumIdentificationProtocolType> SpectrumIdentificationProtocol {
            get {
                return this.spectrumIdentificationProtocolField;
            }
            set {
                this.spectrumIdentificationProtocolField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SpectrumIdentificationProtocolType {
        
        private ParamType searchTypeField;
        
        private ParamListType additionalSearchParamsField;
        
        private System.Collections.Generic.List<SearchModificationType> modificationParamsField;
        
        private EnzymesType enzymesField;
        
        private System.Collections.Generic.List<CVParamType> fragmentToleranceField;
        
        private System.Collections.Generic.List<CVParamType> parentToleranceField;
        
        private ParamListType thresholdField;
        
        private string idField;
        
        private string analysisSoftware_refField;
        
        public ParamType SearchType {
            get {
                return this.searchTypeField;
            }
            set {
                this.searchTypeField = value;
            }
        }
        
        public ParamListType AdditionalSearchParams {
            get {
                return this.additionalSearchParamsField;
            }
            set {
                this.additionalSearchParamsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SearchModification", IsNullable=false)]
        public System.Collections.Generic.List<SearchModificationType> ModificationParams {
            get {
                return this.modificationParamsField;
            }
            set {
                this.modificationParamsField = value;
            }
        }
        
        public EnzymesType Enzymes {
            get {
                return this.enzymesField;
            }
            set {
                this.enzymesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("cvParam", IsNullable=false)]
        public System.Collections.Generic.List<CVParamType> FragmentTolerance {
            get {
                return this.fragmentToleranceField;
            }
            set {
                this.fragmentToleranceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("cvParam", IsNullable=false)]
        public System.Collections.Generic.List<CVParamType> ParentTolerance {
            get {
                return this.parentToleranceField;
            }
            set {
                this.parentToleranceField = value;
            }
        }
        
        public ParamListType Threshold {
            get {
                return this.thresholdField;
            }
            set {
                this.thresholdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string analysisSoftware_ref {
            get {
                return this.analysisSoftware_refField;
            }
            set {
                this.analysisSoftware_refField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SearchModificationType {
        
        private System.Collections.Generic.List<CVParamType> specificityRulesField;
        
        private System.Collections.Generic.List<CVParamType> cvParamField;
        
        private bool fixedModField;
        
        private float massDeltaField;
        
        private string residuesField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("cvParam", IsNullable=false)]
        public System.Collections.Generic.List<CVParamType> SpecificityRules {
            get {
                return this.specificityRulesField;
            }
            set {
                this.specificityRulesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("cvParam")]
        public System.Collections.Generic.List<CVParamType> cvParam {
            get {
                return this.cvParamField;
            }
            set {
                this.cvParamField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool fixedMod {
            get {
                return this.fixedModField;
            }
            set {
                this.fixedModField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float massDelta {
            get {
                return this.massDeltaField;
            }
            set {
                this.massDeltaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string residues {
            get {
                return this.residuesField;
            }
            set {
                this.residuesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class EnzymesType {
        
        private System.Collections.Generic.List<EnzymeType> enzymeField;
        
        private bool independentField;
        
        [System.Xml.Serialization.XmlElementAttribute("Enzyme")]
        public System.Collections.Generic.List<EnzymeType> Enzyme {
            get {
                return this.enzymeField;
            }
            set {
                this.enzymeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool independent {
            get {
                return this.independentField;
            }
            set {
                this.independentField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class EnzymeType {
        
        private ParamListType enzymeNameField;
        
        private string idField;
        
        private string nameField;
        
        private int missedCleavagesField;
        
        private bool missedCleavagesSpecifiedField;
        
        private bool semiSpecificField;
        
        private bool semiSpecificSpecifiedField;
        
        public ParamListType EnzymeName {
            get {
                return this.enzymeNameField;
            }
            set {
                this.enzymeNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int missedCleavages {
            get {
                return this.missedCleavagesField;
            }
            set {
                this.missedCleavagesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool missedCleavagesSpecified {
            get {
                return this.missedCleavagesSpecifiedField;
            }
            set {
                this.missedCleavagesSpecifiedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool semiSpecific {
            get {
                return this.semiSpecificField;
            }
            set {
                this.semiSpecificField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool semiSpecificSpecified {
            get {
                return this.semiSpecificSpecifiedField;
            }
            set {
                this.semiSpecificSpecifiedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SpectrumIdentificationType {
        
        private System.Collections.Generic.List<InputSpectraType> inputSpectraField;
        
        private System.Collections.Generic.List<SearchDatabaseRefType> searchDatabaseRefField;
        
        private string idField;
        
        private string spectrumIdentificationProtocol_refField;
        
        private string spectrumIdentificationList_refField;
        
        [System.Xml.Serialization.XmlElementAttribute("InputSpectra")]
        public System.Collections.Generic.List<InputSpectraType> InputSpectra {
            get {
                return this.inputSpectraField;
            }
            set {
                this.inputSpectraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SearchDatabaseRef")]
        public System.Collections.Generic.List<SearchDatabaseRefType> SearchDatabaseRef {
            get {
                return this.searchDatabaseRefField;
            }
            set {
                this.searchDatabaseRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string spectrumIdentificationProtocol_ref {
            get {
                return this.spectrumIdentificationProtocol_refField;
            }
            set {
                this.spectrumIdentificationProtocol_refField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string spectrumIdentificationList_ref {
            get {
                return this.spectrumIdentificationList_refField;
            }
            set {
                this.spectrumIdentificationList_refField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class InputSpectraType {
        
        private string spectraData_refField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string spectraData_ref {
            get {
                return this.spectraData_refField;
            }
            set {
                this.spectraData_refField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class SearchDatabaseRefType {
        
        private string searchDatabase_refField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string searchDatabase_ref {
            get {
                return this.searchDatabase_refField;
            }
            set {
                this.searchDatabase_refField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psidev.info/psi/pi/mzIdentML/1.2")]
    public class ProteinDetectionType {
        
        private string idField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
