/*
 * Holds the dimensions, eight side covers, four hole slots and three material IDs that describe a
 * hood build, and is serialized as a data contract. The constructor and the OnDeserializing hook
 * both run Initialize, so every Length, Cover and Hole starts non-null and the materials start at
 * their default IDs before any stored values are applied. AddHole fills the first slot whose hole
 * is not valid, and the two counting methods scan all four slots in the same order. The material
 * properties fall back to their defaults when assigned null.
 */
using System;
using System.Runtime.Serialization;
using Welvidor.IRTParams;

namespace Brarania.BusinessLayerEntities
{
    [Serializable]
    [DataContract]
    public class HoodBuildInfo
    {
        #region --------------- Fields ---------------
        [DataMember] public Length Height { get; set; }
        [DataMember] public Length Length { get; set; }
        [DataMember] public Length LengthExtra { get; set; }
        [DataMember] public Length Width { get; set; }
        [DataMember] public Length WidthRight { get; set; }
        [DataMember] public Length WidthLeft { get; set; }
        [DataMember] public Length JacketHeight { get; set; }

        [DataMember] public Cover LeftSide { get; set; }
        [DataMember] public Cover Top { get; set; }
        [DataMember] public Cover Bottom { get; set; }
        [DataMember] public Cover RightSide { get; set; }
        [DataMember] public Cover RightHorizontalSide { get; set; }
        [DataMember] public Cover RightVerticalSide { get; set; }
        [DataMember] public Cover LeftHorizontalSide { get; set; }
        [DataMember] public Cover LeftVerticalSide { get; set; }
        [DataMember] public Hole Hole1 { get; set; }
        [DataMember] public Hole Hole2 { get; set; }
        [DataMember] public Hole Hole3 { get; set; }
        [DataMember] public Hole Hole4 { get; set; }
        /// <summary>
        /// The material IDs are private fields marked as data members, so serialization reads and
        /// writes them directly and does not pass through the null-fallback setters below.
        /// </summary>
        [DataMember] private string mMaterialID;
        [DataMember] private string mMaterialForSidesID;
        [DataMember] private string mMaterialForRoofID;
        private const string RUST_PROOF_STEEL_ID = "1";
        private const string MATERIALFORSIDES_RUST_PROOF_STEEL_ID = "82";
        private const string MATERIALFORROOF_ALUMINUM_ID = "69";


        #endregion --------------- Fields ---------------

        #region --------------- Public Methods ---------------
        public HoodBuildInfo()
        {
            Initialize();
        }

        #region -------- Private methods ---------
        private void Initialize()
        {
            Height = new Length();
            Length = new Length();
            LengthExtra = new Length();
            Width = new Length();
            WidthRight = new Length();
            WidthLeft = new Length();
            JacketHeight = new Length();

            // Every cover, including Top and Bottom, starts with hasSide set to true.
            LeftSide = new Cover() { hasSide = true };
            RightSide = new Cover() { hasSide = true };
            LeftHorizontalSide = new Cover() { hasSide = true };
            RightHorizontalSide = new Cover() { hasSide = true };
            LeftVerticalSide = new Cover() { hasSide = true };
            RightVerticalSide = new Cover() { hasSide = true };

            Top = new Cover() { hasSide = true };
            Bottom = new Cover() { hasSide = true };

            Hole1 = new Hole();
            Hole2 = new Hole();
            Hole3 = new Hole();
            Hole4 = new Hole();

            mMaterialID = RUST_PROOF_STEEL_ID;
            mMaterialForSidesID = MATERIALFORSIDES_RUST_PROOF_STEEL_ID;
            mMaterialForRoofID = MATERIALFORROOF_ALUMINUM_ID;
        }

        public string MaterialID
        {
            get => mMaterialID;
            // Assigning null restores the rust-proof steel default instead of storing null; the
            // two properties below follow the same rule with their own defaults.
            set => mMaterialID = value ?? RUST_PROOF_STEEL_ID;
        }

        public string MaterialForSidesID
        {
            get => mMaterialForSidesID;
            set => mMaterialForSidesID = value ?? MATERIALFORSIDES_RUST_PROOF_STEEL_ID;
        }

        public string MaterialForRoofID
        {
            get => mMaterialForRoofID;
            set => mMaterialForRoofID = value ?? MATERIALFORROOF_ALUMINUM_ID;
        }


        /// <summary>
        /// Adds one for each slot whose IsValid returns true, so the result is always between 0 and
        /// 4.
        /// </summary>
        public int CountHoles()
        {
            int count = 0;

            if (Hole1.IsValid())
            {
                count++;
            }
            if (Hole2.IsValid())
            {
                count++;
            }
            if (Hole3.IsValid())
            {
                count++;
            }
            if (Hole4.IsValid())
            {
                count++;
            }

            return (count);
        }

        public int CountRectangleHoles()
        {
            int count = 0;

            // A valid hole counts as rectangular only when its Diameter is below 0.010: a valid
            // hole with Diameter 0.008 is counted, while one with 0.010 is not.
            if (Hole1.IsValid() && Hole1.Diameter < 0.010)
            {
                count++;
            }
            if (Hole2.IsValid() && Hole2.Diameter < 0.010)
            {
                count++;
            }
            if (Hole3.IsValid() && Hole3.Diameter < 0.010)
            {
                count++;
            }
            if (Hole4.IsValid() && Hole4.Diameter < 0.010)
            {
                count++;
            }

            return (count);
        }

        /// <summary>
        /// Checks Hole1 to Hole4 in order and stores the given hole in the first slot whose current
        /// hole is not valid. When all four are valid, the hole is not stored and no error is
        /// raised.
        /// </summary>
        public void AddHole(Hole hole)
        {
            if (!Hole1.IsValid())
            {
                Hole1 = hole;
            } 
            else if (!Hole2.IsValid())
            {
                Hole2 = hole;
            }
            else if (!Hole3.IsValid())
            {
                Hole3 = hole;
            }
            else if (!Hole4.IsValid())
            {
                Hole4 = hole;
            }
        }

        /// <summary>
        /// DataContractSerializer does not run constructors, so this hook calls Initialize before
        /// any members are read. Members missing from the stream then keep their defaults instead
        /// of being left null.
        /// </summary>
        [OnDeserializing]
        void OnDeserializingMethod(StreamingContext context)
        {
            Initialize();
        }
        #endregion --------- Private Methods ---------

        #endregion ------------- Public Methods --------------


    }
}
