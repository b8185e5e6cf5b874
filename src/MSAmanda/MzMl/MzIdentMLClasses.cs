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
}
