using System.IO;

namespace SelvaVel
{
    /// <summary>
    /// Base of the vector-analysis elements: a name, a draft flag and the coordinate system the
    /// element is given in. Two elements are equal when their names are equal. The element
    /// classes derive from it and add their data.
    /// </summary>
    public partial class VAElement
    {
        public enum VAElement_Type { UNDEF, VAELEMENT_BASECLASS, COORD_SYS, SPACECURVE, SCALARFIELD, VECTORFIELD, POSITIONVECTOR, FIELDVECTOR, SURFACE, VOLUME }

        public string name;
        public bool isDraft;
        public VACoordSys vaCoordSys;

        public VAElement(string name)
        {
            this.name = name;
            this.isDraft = false;
            this.vaCoordSys = null;
        }

        public virtual VAElement_Type getVAElementType() { return VAElement_Type.VAELEMENT_BASECLASS; }
        public bool isCoordSys() { return getVAElementType() == VAElement_Type.COORD_SYS; }
        public bool isSpaceCurve() { return getVAElementType() == VAElement_Type.SPACECURVE; }
        public bool isScalarField() { return getVAElementType() == VAElement_Type.SCALARFIELD; }
        public bool isVectorField() { return getVAElementType() == VAElement_Type.VECTORFIELD; }
        public bool isPosVector() { return getVAElementType() == VAElement_Type.POSITIONVECTOR; }
        public bool isFieldVector() { return getVAElementType() == VAElement_Type.FIELDVECTOR; }

        /// <summary>
        /// The element classes return a copy of their own class.
        /// </summary>
        public virtual VAElement getCopy()
        {
            return new VAElement(name) { isDraft = this.isDraft, vaCoordSys = this.vaCoordSys };
        }
        /// <summary>
        /// Renames an identifier in the element's expressions; the base element has none.
        /// </summary>
        public virtual int exchangeSymbolFromTo(string from, string to)
        {
            return 0;
        }

        /// <summary>
        /// True if the element is given in that coordinate system; systems are compared by name.
        /// </summary>
        public virtual bool referencesCoordSys(VACoordSys cs)
        {
            return vaCoordSys != null && string.CompareOrdinal(vaCoordSys.name, cs.name) == 0;
        }
        /// <summary>
        /// Replaces the element's coordinate system by the one of the same name in
        /// MCVarious.vaCoordSys_List; false if there is none.
        /// </summary>
        public virtual bool attachToNewCoordSys()
        {
            if (vaCoordSys == null) return true;
            VACoordSys cs = MCVarious.vaCoordSys_List.Find(x => string.CompareOrdinal(x.name, vaCoordSys.name) == 0);
            if (cs != null) vaCoordSys = cs;
            return cs != null;
        }

        /// <summary>
        /// The element classes write their data after this part. The coordinate system is written
        /// by name.
        /// </summary>
        public virtual void writeToFile(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(isDraft);
            bw.Write(vaCoordSys?.name ?? string.Empty);
        }
        /// <summary>
        /// Links the coordinate system by name to one of MCVarious.vaCoordSys_List, or keeps a
        /// stand-in of that name that attachToNewCoordSys replaces once the system is listed.
        /// </summary>
        public virtual bool readFromFile(BinaryReader br)
        {
            name = br.ReadString();
            isDraft = br.ReadBoolean();
            string csName = br.ReadString();
            vaCoordSys = csName.Length == 0 ? null : MCVarious.vaCoordSys_List.Find(x => string.CompareOrdinal(x.name, csName) == 0) ??
                new VACoordSys(csName, VACoordSys.VACoordSys_Type.USER_DEFINED);
            return true;
        }
        /// <summary>
        /// Writes the element type and then the element, so readElementFromFile can create the
        /// right class.
        /// </summary>
        public static void writeElementToFile(BinaryWriter bw, VAElement element)
        {
            bw.Write((int)element.getVAElementType());
            element.writeToFile(bw);
        }
        /// <summary>
        /// Null if the type is unknown or the element can't be read.
        /// </summary>
        public static VAElement readElementFromFile(BinaryReader br)
        {
            VAElement element;
            switch ((VAElement_Type)br.ReadInt32())
            {
                case VAElement_Type.VAELEMENT_BASECLASS:
                    element = new VAElement(string.Empty);
                    break;
                case VAElement_Type.COORD_SYS:
                    element = new VACoordSys_UserDefined(string.Empty);
                    break;
                case VAElement_Type.SPACECURVE:
                    element = new VASpaceCurve(string.Empty);
                    break;
                case VAElement_Type.SCALARFIELD:
                    element = new VAScalarField(string.Empty);
                    break;
                case VAElement_Type.VECTORFIELD:
                    element = new VAVectorField(string.Empty);
                    break;
                case VAElement_Type.POSITIONVECTOR:
                    element = new VAPosVector(string.Empty);
                    break;
                case VAElement_Type.FIELDVECTOR:
                    element = new VAFieldVector(string.Empty);
                    break;
                default:
                    return null;
            }
            return element.readFromFile(br) ? element : null;
        }

        public override bool Equals(object obj)
        {
            return obj is VAElement other && string.CompareOrdinal(name, other.name) == 0;
        }
        public override int GetHashCode()
        {
            return (name ?? string.Empty).GetHashCode();
        }
    }
}
