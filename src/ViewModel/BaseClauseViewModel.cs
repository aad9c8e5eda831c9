/*
 * Base of the filter clause tree and of the binary and text formats that clauses are saved in.
 * SaveToStream writes a shared header of type byte, strict flag and length-prefixed UTF-16
 * metadata name, each subclass appends its own fields, and LoadFromStream reads them back in the
 * same order. ReadFromStream peeks at the type byte to choose the subclass and then lets it load.
 * SaveToString and ReadFromString wrap that stream in Deflate compression and Base64, so a whole
 * clause tree fits in one string.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Input;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    public class BaseClauseViewModel : BindableBase
    {
        public bool IsStrict;
        public string MetadataName;
        public Action<BaseClauseViewModel> _deleteAction;
        ICommand _deleteClause;


        public BaseClauseViewModel() { 
        }

        public BaseClauseViewModel(Action<BaseClauseViewModel> deleteAction, bool isStrict) {
            _deleteAction = deleteAction;
            // The command captures the deleteAction parameter, not the _deleteAction field, so
            // assigning the field later does not change what the command calls; the parameterless
            // constructor leaves the command null.
            _deleteClause = new DelegateCommand(()=>deleteAction.Invoke(this)); 
            IsStrict = isStrict;
        }

        public static BaseClauseViewModel ReadFromStream(MemoryStream MS)
        {
            // leaveOpen is true so disposing the reader does not close MS, which the chosen
            // subclass still has to read.
            using (BinaryReader br = new BinaryReader(MS, System.Text.Encoding.UTF8, true))
            {
                byte typeByte = br.ReadByte();
                // Rewinds over the peeked byte, because every LoadFromStream starts by reading the
                // type byte itself.
                MS.Position -= 1;
                switch (typeByte)
                {
                    case LogicalClauseViewModel.logicalClauseTypeID:
                    {
                        LogicalClauseViewModel clause = new LogicalClauseViewModel();
                        clause.LoadFromStream(MS);
                        return clause;
                    }
                    case TextClauseViewModel.textClauseTypeID:
                    {
                        TextClauseViewModel clause = new TextClauseViewModel();
                        clause.LoadFromStream(MS);
                        return clause;
                    }
                    case NumericalClauseViewModel.numericalClauseTypeID:
                    {
                        NumericalClauseViewModel clause = new NumericalClauseViewModel();
                        clause.LoadFromStream(MS);
                        return clause;
                    }
                }
            }
            // Reached when the type byte matches no case; an empty stream instead throws
            // EndOfStreamException from ReadByte.
            throw new NotSupportedException("Unrecognised clause type.");
        }

        public virtual void LoadFromStream(MemoryStream MS)
        {
            using (BinaryReader br = new BinaryReader(MS, System.Text.Encoding.UTF8, true))
            {
                // The type byte is read only to move past it; the caller already chose the class
                // from it.
                byte typeByte = br.ReadByte();
                this.IsStrict = br.ReadBoolean();
                // Length in bytes, not characters: "pH" in UTF-16 is 4 bytes. A length of 0 leaves
                // MetadataName unchanged, so both a null and an empty name load back as null on a
                // new instance.
                int MetadataLabelLen = br.ReadInt32();
                if(MetadataLabelLen>0)
                    this.MetadataName = System.Text.Encoding.Unicode.GetString(br.ReadBytes(MetadataLabelLen));
            }
        }

        public virtual void SaveToStream(MemoryStream MS)
        {
            using (BinaryWriter bw = new BinaryWriter(MS, System.Text.Encoding.UTF8, true))
            {
                // Any class other than the logical and text clauses, including BaseClauseViewModel
                // itself, is tagged with the numerical ID.
                byte typeByte = this is LogicalClauseViewModel ? LogicalClauseViewModel.logicalClauseTypeID : 
                                this is TextClauseViewModel ? TextClauseViewModel.textClauseTypeID :
                                NumericalClauseViewModel.numericalClauseTypeID;
                bw.Write(typeByte);
                bw.Write(this.IsStrict);
                if (MetadataName == null)
                {
                    bw.Write(0);
                }
                else
                {
                    byte[] strLabel = System.Text.Encoding.Unicode.GetBytes(this.MetadataName);
                    bw.Write(strLabel.Length);
                    bw.Write(strLabel);
                }
            }
        }

        public string SaveToString()
        {
            using (MemoryStream MSdecompressed = new MemoryStream())
            {
                this.SaveToStream(MSdecompressed);
                MSdecompressed.Position = 0;
                using (MemoryStream MSCompressed = new MemoryStream())
                {
                    // The compressing stream must be disposed before ToArray is read, since
                    // disposing it writes the final compressed block; leaveOpen keeps MSCompressed
                    // usable after that.
                    using (DeflateStream compressHandle = new DeflateStream(MSCompressed, CompressionLevel.Optimal, true))
                    {
                        MSdecompressed.CopyTo(compressHandle);
                    }
                    MSCompressed.Position = 0;
                    return Convert.ToBase64String(MSCompressed.ToArray());
                }
            }
        }

        public static BaseClauseViewModel ReadFromString(string base64String)
        {
            // Text that is not valid Base64 throws FormatException here, before any decompression.
            byte[] arrCompressed = Convert.FromBase64String(base64String);
            using (MemoryStream MSCompressed = new MemoryStream(arrCompressed))
            {
                using (DeflateStream decompressHandle = new DeflateStream(MSCompressed, CompressionMode.Decompress, true))
                {
                    using (MemoryStream MSDecompressed = new MemoryStream())
                    {
                        decompressHandle.CopyTo(MSDecompressed);
                        MSDecompressed.Position = 0;
                        return BaseClauseViewModel.ReadFromStream(MSDecompressed);
                    }
                }
            }
        }

        /// <summary>
        /// Bound display text; it goes through ToString, which each subclass overrides.
        /// </summary>
        public string DisplayString
        {
            get{ return this.ToString(); }
        }

        public ICommand DeleteClause
        {
            get { return _deleteClause; }
            set { _deleteClause = value; }
        }

    }
}
