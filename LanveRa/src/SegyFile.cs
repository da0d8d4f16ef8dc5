using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace LanveRa
{
	/// <summary>
	/// Summary description for SegyFile.
	/// </summary>
	public class SegyFile : System.Windows.Forms.UserControl
	{
        public ParamView par;
        /// <summary>
        ///  длина файла в байтах
        /// </summary>
        public long FileLen = 0;
        /// <summary>
        /// количество трасс в файле
        /// </summary>
        public long NtrasInFile;
        /// <summary>
        /// имя сейсмофайла
        /// </summary>
        public string FileName; 
        /// <summary>
        /// позиция текущей трассы в файле
        /// </summary>
        public long TrasPos = 0;
        /// <summary>
        /// текстовый заголовок, 3200 символов
        /// </summary>
        public string	FileHeader;
        /// <summary>
        /// байты текстового и бинарного заголовка, 3600 байт
        /// </summary>
        public byte[]	FileHeaderBytes;
        /// <summary>
        /// бинарый заголовок SEG-Y файла
        /// </summary>
        public short[]	BinHeader;
        /// <summary>
        /// бинарый заголовок SEG-Y файла integer
        /// </summary>
        public int[]	iBinHeader;
        /// <summary>
        /// номера кодовых страниц
        /// </summary>
        public int CodePage1;
        public int CodePage2;
        /// <summary>
        /// формат отсчетов трасс
        /// </summary>
        public int		format;
        /// <summary>
        /// длина текстового заголовка
        /// </summary>
        public int		FileHeaderLen;
        /// <summary>
        /// длина бинарного заголовка
        /// </summary>
        public int		BinHeaderLen;
        /// <summary>
        /// максимумр количества трасс для чтения из сейсмофайла
        /// </summary>
        public int Max_Traces;
        /// <summary>
        /// позиция перввой трассы в файле
        /// </summary>
        public long TrasPosBegin;
        /// <summary>
        /// одна трасса
        /// </summary>
        public Trass traceOne;
        /// <summary>
        /// длина основной трассы
        /// </summary>
        private int traceLengthMain;
        /// <summary>
        /// дискретность по времени
        /// </summary>
        public float DT;
        /// <summary>
        /// длина трассы
        /// </summary>
        public int TrasLen;

        public Trass tras;
        /// <summary>
        /// список с трассами
        /// </summary>
        public System.Collections.ArrayList TrasList;
        /// <summary>
        /// список с фоновыми трассами
        /// </summary>
        public ArrayList FonTrasList;
        /// <summary>
        /// список с номерами байтов для каждой трассы
        /// </summary>
        public ArrayList arrPos = new ArrayList();
        /// <summary>
        /// конфиденциальные группы
        /// </summary>
        public MyConfid cgs = new MyConfid();
        /// <summary>
        /// массив с байтной структурой
        /// </summary>
        public ArrayList arrSegyStruct = new ArrayList();
        /// <summary>
        /// загрузить описание байтной структуры заголовков трасс
        /// </summary>
        private void GetSegyStructure()
        {
            
            if ( arrSegyStruct.Count == 0 )
            {
                SegyStructDef sd = new SegyStructDef();
                sd.WorkDir = System.IO.Directory .GetCurrentDirectory ();
                sd.RunNoShow ();
                arrSegyStruct = sd.arrSegyStruct;
                sd.Dispose ();
            }
        }
        /// <summary>
        /// открывает сейсмический файл
        /// </summary>
        /// <param name="filename">filename - имя файла на диске</param>
        /// <param name="FORMAT">FORMAT - формат 1,2,3</param>
        /// <param name="Pos">Pos - позиция с которой  начинается чтение</param> 
        public long OpenFile(string filename,int FORMAT,bool fon,long Pos)
        {
            BinHeaderLen=100;
            FileHeaderLen=3200;
            FileName = filename;
            FileHeaderBytes=new byte[3600];
            byte [] c=new byte[4];
            Int32[] bv=new Int32[BinHeaderLen];
            char[] cTextHeader=new char[FileHeaderLen];
            if (arrSegyStruct.Count == 0)GetSegyStructure();
            if (Pos == 0)
            {
                if (fon)
                {
                    FonTrasList=new ArrayList();
                }
                else
                {
                    TrasList = new ArrayList();
                }
                CodePage1 = 870;
                CodePage2 = 1201;
                if (Max_Traces == 0)
                {
                    Max_Traces = 100;
                }
            }
            GetHeaderBytes(filename);
            StreamReader sr=new System.IO.StreamReader(filename, System.Text.Encoding.GetEncoding(CodePage1), false);
            if(sr!=null)
            try
            {
                //размер файла в байтах
                FileLen = sr.BaseStream.Length;
                BinaryReader br=new BinaryReader(sr.BaseStream,System.Text.Encoding.GetEncoding(CodePage1)); 
                if (Pos == 0) //если начало файла
                {
                    //TEXTUAL FILE HEADER
                    for(int i=0;i<FileHeaderLen;i++)
                    {
                        cTextHeader[i]=br.ReadChar(); 
                    }
                    string s=new string(cTextHeader);
                    FileHeader = s;
                    BinHeader=new short[2*BinHeaderLen];
                    iBinHeader=new int[BinHeaderLen];
                    sr.BaseStream.Seek(FileHeaderLen,SeekOrigin.Begin);
                    BinaryReader br2=new BinaryReader(sr.BaseStream,System.Text.Encoding.GetEncoding(CodePage2)); 
                    for(int i=0;i<BinHeaderLen;i++)
                    {
                        // Each 4-byte word is big-endian on disk, so its bytes are reversed. After
                        // the reversal, bytes 0-1 hold the low half and bytes 2-3 the high half.
                        // The high half goes to the even slot and the low half to the odd slot.
                        // This keeps BinHeader in file order: BinHeader[k] is the 2-byte field at
                        // file offset 3200 + 2*k.
                        bv[i]=br2.ReadInt32();
                        c=BitConverter.GetBytes(bv[i]);
                        System.Array.Reverse(c);
                        iBinHeader[i]=BitConverter.ToInt32(c,0);
                        int v=i*2+1;
                        BinHeader[v]=BitConverter.ToInt16(c,0);
                        v=i*2;
                        BinHeader[v]=BitConverter.ToInt16(c,2);
                    }
                    if(FORMAT==0)
                    {
                        // BinHeader[12] is the 2-byte field at file offset 3224, from which the
                        // sample format is read. A nonzero FORMAT argument overrides it.
                        format=BinHeader[12]; 
                    }
                    else
                    {
                        format=FORMAT;
                    }
                }
                else 
                {
                   sr.BaseStream.Seek(Pos,SeekOrigin.Begin ); 
                }
                tras=new Trass();
                tras.arrSegyStruct = arrSegyStruct;
                // When Pos is nonzero, BinHeader is not re-read here. It must already hold the
                // header from an earlier call with Pos == 0, or these reads fail.
                tras.h_dt=BinHeader[8];
                tras.h_len=BinHeader[10];

                while (tras.Read(sr.BaseStream, format, arrSegyStruct))
                {
                    // SampleInterv is taken as microseconds, so 0.001 turns it into milliseconds.
                    // For example, 2000 becomes 2.0.
                    DT=(float)(0.001*(Int16)tras.Header["SampleInterv"]);
                    if(fon)
                    {
                        // Both lists check the limit after adding, so the loop stops at Max_Traces
                        // entries with no trace read and dropped.
                        FonTrasList.Add(tras);
                        if (FonTrasList.Count >= Max_Traces) break;
                    }
                    else
                    {
                        TrasList.Add(tras);
                        if (TrasList.Count >= Max_Traces)
                            break;
                    }
                    tras=new Trass();
                    tras.arrSegyStruct = arrSegyStruct;
                    tras.h_dt=BinHeader[8];
                    tras.h_len=BinHeader[10];
                }

            }
            catch
            {
                // A file shorter than its headers ends the reading here, and the reader is closed.
                sr.Close();
                throw;
            }
            // Record size is the sample count times the sample size plus the 240-byte trace
            // header. For example, 1000 samples give 4240 bytes. GetBufByTraceNum uses this size to
            // seek, so it assumes every trace has the same length.
            if ( TrasList != null && TrasList.Count >0 )traceLengthMain=((Trass)TrasList[0]).tr.Length * Trass.SampleSize(format) + 240;
            // The returned position is where the next call should resume, passed back in as Pos.
            Pos=sr.BaseStream.Seek(0,SeekOrigin.Current);
            sr.Close();
            return Pos;
        }
        /// <summary>
        /// получить байты бинарного и текстового заголовка
        /// </summary>
        public void GetHeaderBytes(string name )
        {
            FileHeaderBytes=new byte[3600];
            BinaryReader br=new BinaryReader(File.Open(name,FileMode.Open,FileAccess.Read,FileShare.Read)); 
            // Only up to 3600 bytes are read, with no check of how many arrived. For a shorter
            // file the rest stays zero.
            br.Read(FileHeaderBytes,0,3600);
            br.Close();
        }
        /// <summary>
        /// определить формат трасс и количество трасс в файле
        /// </summary>
        public bool GetFormat(string NameFile)
        {
            if (arrSegyStruct.Count == 0) GetSegyStructure();
            Trass tr = new Trass();
            tr.arrSegyStruct = arrSegyStruct;
            if( FileHeaderBytes == null )
            {
                GetHeaderBytes( NameFile );
            }
            if( FileHeaderBytes.Length == 0 )
            {
                GetHeaderBytes( NameFile );
            }
            BinHeaderLen				= 100;
            FileHeaderLen				= 3200;
            byte [] c					= new byte[4];       
            Int32[] bv					= new Int32[BinHeaderLen];
            char[] cTextHeader			= new char[FileHeaderLen];
            CodePage1					= 870;
            CodePage2					= 1201;
            StreamReader sr				= new System.IO.StreamReader(NameFile, System.Text.Encoding.GetEncoding(CodePage1), false);
            if(sr!=null)
            {
                BinaryReader br			= new BinaryReader(sr.BaseStream,System.Text.Encoding.GetEncoding(CodePage1)); 
                //Текстовый заголовок
                for(int i=0;i<FileHeaderLen;i++)
                {
                    cTextHeader[i]		= br.ReadChar(); 
                }
                string s				= new string(cTextHeader);
                FileHeader				= s;
                //бинарный заголовок
                BinHeader				= new short[2 * BinHeaderLen];//два байта
                iBinHeader				= new int[BinHeaderLen];//четыре байта
                sr.BaseStream.Seek(FileHeaderLen,SeekOrigin.Begin);
                BinaryReader br2		= new BinaryReader(sr.BaseStream,System.Text.Encoding.GetEncoding(CodePage2)); 
                for(int i=0;i<BinHeaderLen;i++)
                {
                    bv[i]			= br2.ReadInt32();
                    c				= BitConverter.GetBytes(bv[i]);
                    System.Array.Reverse(c);
                    iBinHeader[i]	= BitConverter.ToInt32(c,0);
                    int v			= i*2+1;
                    BinHeader[v]	= BitConverter.ToInt16(c,0);
                    v				= i*2;
                    BinHeader[v]	= BitConverter.ToInt16(c,2);
                }
                // The format is always taken from the file here. No caller override applies.
                format					= BinHeader[12];
                tr.ReadHeadersOnly(sr.BaseStream,format);

                long LengthFile			= sr.BaseStream.Seek(0,SeekOrigin.End);

                //количество трасс в файле

                long TrasPos			= LengthFile - 4 * BinHeaderLen - FileHeaderLen;
                long Ntras				= 0;
                if(format!=3)
                {
                    // The trace count assumes equal-sized records, with 4-byte samples except for
                    // format 3, which uses 2 bytes. A trailing partial record is dropped by the
                    // integer division.
                    Ntras				= TrasPos/( 240 + (Int16)tr.Header["TraceLength"] * 4);    
                }
                else if(format==3)
                {
                    // In format 3 with 1000 samples, each record is 240 + 2000 = 2240 bytes.
                    Ntras				= TrasPos/( 240 + (Int16)tr.Header["TraceLength"] * 2);
                }
                NtrasInFile				= Ntras;
                TrasLen					= (Int16)tr.Header["TraceLength"];
                int dt					= (Int16)tr.Header["SampleInterv"];
                DT						= dt*0.001f;

                // A trace-header interval outside 0.125 to 16 ms is treated as not valid. In that
                // case both DT and TrasLen fall back to the binary header at offsets 3216 and
                // 3220.
                if(DT>16.0f || DT <0.125f)//6c 05 - байты, дискретизация больше 4096 мкс реальная в файле
                {
                    DT					= (float)(0.001*BinHeader[8]);
                    TrasLen				= BinHeader[10];
                }
            }
            sr.Close();
            return true;
        }
        /// <summary>
        /// прочитать из файла header одной трассы
        /// </summary>
        public Trass GetOneTraceHeader( string name, long num)
        {
            GetFormat(name);	//формат входного файла
            // Valid indexes end at NtrasInFile - 1.
            if(num >= NtrasInFile)return null;
            StreamReader sr		= new System.IO.StreamReader(name, System.Text.Encoding.GetEncoding(CodePage1), false);
            if(sr==null)return null;
        
            // Trace num 0 starts at 3600, and num 2 with 1000 4-byte samples starts at
            // 3600 + 2 * 4240 = 12080.
            long curPos			= (240 + TrasLen*Trass.SampleSize(format)) * num + FileHeaderLen + BinHeaderLen*4;
            sr.BaseStream.Seek(curPos,SeekOrigin.Begin); 
            TrasPos				= curPos;
            Trass traceHeader	= new Trass();
            traceHeader.arrSegyStruct = arrSegyStruct;
            traceHeader.ReadHeadersOnly(sr.BaseStream,format);
            sr.Close();
            DT					= (float)(0.001*(Int16)traceHeader.Header["SampleInterv"]);	
            return traceHeader;
        }
        /// <summary>
        /// прочитать из фалйа одну трассу
        /// </summary>
        public bool GetOneTrace(string name)
        {
            if (arrSegyStruct.Count == 0)GetSegyStructure(); 
            BinaryReader br		= new BinaryReader(File.Open(name,FileMode.Open,FileAccess.Read,FileShare.Read)); 
            // TrasPos == 0 means start from the first trace. Any other TrasPos, such as one set by
            // GetOneTraceHeader, is read from, into a traceOne made on the first call.
            if(TrasPos == 0)	//первая трасса файла
            {
                TrasPos			= 3600;
                if(br==null)return false;
                traceOne		= new Trass();
                traceOne.arrSegyStruct = arrSegyStruct;
                br.BaseStream.Seek(3600,SeekOrigin.Begin); 
            }
            if(traceOne == null){traceOne = new Trass(); traceOne.arrSegyStruct = arrSegyStruct;}
            TrasPosBegin		= br.BaseStream.Seek(TrasPos,SeekOrigin.Begin); 
            if(traceOne.Read(br.BaseStream,format,arrSegyStruct))
            {
                TrasPos			= br.BaseStream.Seek(0,SeekOrigin.Current);	 //быстрей чем Position
                br.Close();
                DT				= (Int16)traceOne.Header["SampleInterv"]/1000f;
                return true;
            }
            else 
            {
                // Resetting to 0 at the end means the next call restarts from the first trace.
                TrasPos			= 0;//последняя трасса файла
                br.Close();
                return false;
            }
        }
        /// <summary>
        /// сохранить файл
        /// </summary>
        public void SaveTraces(string m_FileName)
        {
            BinaryWriter br=new BinaryWriter(File.Open(m_FileName,FileMode.Create));
            // A binary header is built from the first trace only when none was loaded. In that
            // case TrasList must hold at least one trace.
            if(FileHeaderBytes==null)MakeBinaryHeader((Trass)TrasList[0]);
            SetWriteFormat();
            br.Write(FileHeaderBytes);
            for(int i=0; i<TrasList.Count; i++)
                ((Trass)TrasList[i]).Write(br.BaseStream,format);
            br.Close ();
        }
        /// <summary>
        /// сохранить фоновый файл
        /// </summary>
        public void SaveFonTraces(string m_FileName)
        {
            BinaryWriter br=new BinaryWriter(File.Open(m_FileName,FileMode.Create));
            SetWriteFormat();
            br.Write(FileHeaderBytes);
            for(int i=0;i<FonTrasList.Count;i++)
                ((Trass)FonTrasList[i]).Write(br.BaseStream,format);
            br.Close ();
        }
        /// <summary>
        /// Нормализует фоновый файл
        /// </summary>
        public void NormFile()
        {
            int ntras = FonTrasList.Count;
            int len = (Int16)((Trass)FonTrasList[0]).Header["TraceLength"];
            float max = 0;
            float min = 0;
            // поиск экстремальных значений 
            for( int j=0; j<ntras; j++ )
                for( int i=0; i<len; i++ )
                {
                    if( max < ((Trass)FonTrasList[j]).tr[i] )
                        max = ((Trass)FonTrasList[j]).tr[i];
                    if( min > ((Trass)FonTrasList[j]).tr[i] )
                        min = ((Trass)FonTrasList[j]).tr[i];
                }
            //масштабирующий коэффициент
                float K1 = (float)1000.0/max;
            float K2 = (float)1000.0/min;
            if( K1 > System.Math.Abs(K2) )  K1 = System.Math.Abs(K2);
            for( int j=0; j<ntras; j++ )
                for( int i=0; i<len; i++ )
                    ((Trass)FonTrasList[j]).tr[i]=((Trass)FonTrasList[j]).tr[i]*K1;
        }
        /// <summary>
        /// Конвертирует строку в строковый формат Byte[]
        /// </summary>
        /// <param name="str"></param>
        private void Get_FileHeaderBytes (string str)
        {
            FileHeaderBytes = new Byte[3600];
            char [] cr = str.ToCharArray ();
            Byte[] b=new Byte[cr.Length];
            // Convert.ToByte throws for any char above 255. Characters past index 3600 would
            // overflow the copy.
            for (int i = 0; i < cr.Length; i++) b [i] = Convert.ToByte (cr [i]);
            Array.Copy (b, FileHeaderBytes, b.Length);
        }

        /// <summary>
        ///  инициализирует бинарный заголовок информацией из трассы
        /// </summary>
        public void MakeBinaryHeader(Trass t)
        {
            int dt=(Int16)t.Header["SampleInterv"];
            int Len=(Int16)t.Header["TraceLength"];

            // The 200 shorts cover the 400-byte binary header, indexed the same way as in
            // OpenFile. Index k is at file offset 3200 + 2*k.
            BinHeader=new short[200];
            BinHeader[8]=(short)dt;
            BinHeader[9]=(short)dt;
            BinHeader[10]=(short)Len;
            BinHeader[11]=(short)Len;
            BinHeader[12]=(short)format;
            BinHeader[0]=1;
            BinHeader[2]=1;
            BinHeader[4]=1;
            BinHeader[6]=1;
            BinHeader[14]=1;
            BinHeader[26]=1;
            FileHeaderBytes=new byte[3600];
            for(int i=0;i<BinHeader.Length;i++)
            {
                short xx=BinHeader[i];
                byte [] cr=BitConverter.GetBytes(xx);
                Array.Reverse(cr);
                // BinHeader is left byte-swapped after this loop, while FileHeaderBytes gets the
                // big-endian bytes.
                BinHeader[i]=BitConverter.ToInt16(cr,0);
                FileHeaderBytes[3200+2*i]=cr[0];
                FileHeaderBytes[3200+2*i+1]=cr[1];
            }
        }

        /// <summary>
        /// ставит в заголовок формат, в котором Trass.Write пишет трассы: 5 или 1
        /// </summary>
        public void SetWriteFormat()
        {
            FileHeaderBytes[3224]=0;
            FileHeaderBytes[3225]=(byte)(format==5?5:1);
        }

        private ArrayList GetArrPos(string name)
        {
            ArrayList arrPos = new ArrayList();
            GetFormat(name);
            BinaryReader br=new BinaryReader(File.Open(name,FileMode.Open,FileAccess.Read,FileShare.Read));
            Trass tr = new Trass();
            tr.arrSegyStruct = arrSegyStruct;
            if(br==null)
            {
                return null;
            }
            long TrasPos = br.BaseStream.Seek(3600,SeekOrigin.Begin);
            // The list holds the start of every trace, plus a final entry at the end of the last
            // full trace. That makes its count one more than the number of traces.
            arrPos.Add(TrasPos );  
            while( tr.Read(br.BaseStream,format,arrSegyStruct) )
            {
                // Sample data is dropped right away, because only the stream positions are needed.
                tr.tr=null;
                TrasPos = br.BaseStream.Seek(0,SeekOrigin.Current);
                arrPos.Add( TrasPos );
            }
            br.Close();
            return(arrPos);
        }
        /// <summary>
        /// читает из файла трассы окна в один список
        /// </summary>
        public ArrayList GetOneTraceNum(string name,int num,int nsiz)
        {
            ArrayList arrTras=new System.Collections.ArrayList();
            BinaryReader br=new BinaryReader(File.Open(name,FileMode.Open,FileAccess.Read,FileShare.Read));
            if(arrPos.Count == 0)
            {
                arrPos = GetArrPos(name);
            }
            if(num>=arrPos.Count){br.Close();return null;}
            // The window is centred on num with width nsiz. For example, num 10 and nsiz 6 give
            // traces 7 to 12, with end exclusive. It is clipped at the file start and at the last
            // stored position.
            int begin=num - nsiz/2;
            int end=num + nsiz/2;
            if(begin<0)begin	= 0;
            if(end>=arrPos.Count)end = arrPos.Count - 1;
            for(int i=begin;i<end;i++)
            {
                long pos1=(long)arrPos[i];
                br.BaseStream.Seek(pos1,SeekOrigin.Begin);
                Trass tr = new Trass();
                tr.arrSegyStruct = arrSegyStruct;
                if(tr.Read(br.BaseStream,format,arrSegyStruct))
                {
                    arrTras.Add(tr);
                }
            }
            br.Close();
            return(arrTras);
        }
        /// <summary>
        /// прочитать одну трассу по заданной позиции
        /// </summary>
        public Trass  GetOneTracePos(string name,long pos)
        {
            if ( format == 0 )
            {
                GetFormat(name);
            }
            BinaryReader br=new BinaryReader(File.Open(name,FileMode.Open,FileAccess.Read ,FileShare.Read ));
            br.BaseStream.Seek(pos,SeekOrigin.Begin);
            Trass tr=new Trass();
            tr.arrSegyStruct = arrSegyStruct;

            if(!tr.Read(br.BaseStream,format,arrSegyStruct))
            {
                br.Close();
                return null;
            }
            else
            {
                br.Close();
                return(tr);
            }
        }
        /// <summary>
        /// Прочитать одну трассу по ее номеру в файле
        /// </summary>
        /// <param name="name">имя сейсмического файла</param>
        /// <param name="num">номер трассы</param>
        /// <returns>трасса</returns>
        public Trass GetOneTraceByNum(string name, long num)
        {
            // This uses the same fixed record size as GetOneTraceHeader. TrasLen and format
            // must have been set, for example by GetFormat.
            long Pos = 3600 + num * (240 + TrasLen * Trass.SampleSize(format));

            BinaryReader br = new BinaryReader(File.Open(name, FileMode.Open, FileAccess.Read, FileShare.Read));
            br.BaseStream.Seek(Pos, SeekOrigin.Begin);
            Trass tr = new Trass();
            tr.arrSegyStruct = arrSegyStruct;
            if (!tr.Read(br.BaseStream, format, arrSegyStruct))
            {
                br.Close();
                return null;
            }
            else
            {
                br.Close();
                return (tr);
            }
        }
        
        /// <summary>
        /// получить массив с ярлыками трасс
        /// </summary>
        public int[]  GetLabels(string lname)
        {
            if(TrasList.Count==0)return null;
            int[] la	= new int[TrasList.Count];
            Trass t		= (Trass)TrasList[0];
            //если имя ключа было задано
            if(lname.Length>0)
            {
                for(int i=0;i<TrasList.Count;i++)
                {
                    t				= (Trass)TrasList[i];
                    Type ty			= t.Header[lname].GetType();
                    // Only Int32 and Int16 header values are copied. A key of any other type
                    // leaves 0 in that slot.
                    if(ty.Name=="Int32")
                    {
                        la [i]=(int)t.Header [lname];
                    }
                    if(ty.Name=="Int16")
                    {
                        la [i]=(Int16)t.Header [lname];
                    }
                }
                return la;
            }
            //иначе подбираем сами
            Hashtable ht	= t.Header;
            // Each header key is tried in turn. A key is accepted when its values change by
            // exactly 1 per trace over the whole list. For example, 5, 6, 7, 8 sum to -3, whose
            // absolute value equals the count minus 1. Only steps of 1 are summed, so a step of
            // any other size keeps the sum short and the key is passed over.
            foreach(DictionaryEntry dict in ht)
            {
                string s	= (string)dict.Key ;
                object o	= dict.Value;
                Type ty		= o.GetType();
                for(int i=0;i<TrasList.Count;i++)
                {
                    try
                    {
                        t				= (Trass)TrasList[i];
                        if(ty.Name=="Int32")
                        {
                            la [i]		= (int)t.Header [s];
                        }
                        if(ty.Name=="Int16")
                        {
                            la [i]		= (Int16)t.Header [s];
                        }
                    }
                    catch (Exception ex)
                    {
                        string s1="SegyFile::GetLabels:: ty.Nnae = "+ty.Name+" klu = "+s+"\n"+ex.ToString();
                        MessageBox.Show( ex.ToString () );
                    }
                }
                //подсчет
                long sum	= 0;
                for(int i=0;i<la.Length-1;i++)
                {
                    if(Math.Abs(la[i]-la[i+1]) == 1) sum += la[i]-la[i+1];
                }
                if((int)Math.Abs(sum) != la.Length-1)
                {
                    continue;
                }
                return la;
            }
            // When no key fits, the labels fall back to 1, 2, 3, and so on.
            for(int i=0;i<la.Length;i++)
            {
                la[i]=i+1;
            }
            return la;
        }
        /// <summary>
        /// получить тип файла Обработки или Входного файла
        /// </summary>
        /// <returns>Тип файла - Файл входы - 0, Файл Обработки - 1, Файл Дуб - 2</returns>
        public int GetFileType(string NameFile)
        {
            #region -- чтение заголовков файла
            if (FileHeaderBytes == null)
            {
                GetHeaderBytes(NameFile);
            }
            if (FileHeaderBytes.Length == 0)
            {
                GetHeaderBytes(NameFile);
            }
            BinHeaderLen = 100;
            FileHeaderLen = 3200;
            byte[] c = new byte[4];
            Int32[] bv = new Int32[BinHeaderLen];
            char[] cTextHeader = new char[FileHeaderLen];
            CodePage1 = 870;
            CodePage2 = 1201;
            StreamReader sr = new System.IO.StreamReader(NameFile, System.Text.Encoding.GetEncoding(CodePage1), false);
            if (sr != null)
            {
                BinaryReader br = new BinaryReader(sr.BaseStream, System.Text.Encoding.GetEncoding(CodePage1));
                //Текстовый заголовок
                for (int i = 0; i < FileHeaderLen; i++)
                {
                    cTextHeader[i] = br.ReadChar();
                }
                string s = new string(cTextHeader);
                FileHeader = s;
                //бинарный заголовок
                BinHeader = new short[2 * BinHeaderLen];//два байта
                iBinHeader = new int[BinHeaderLen];//четыре байта
                sr.BaseStream.Seek(FileHeaderLen, SeekOrigin.Begin);
                BinaryReader br2 = new BinaryReader(sr.BaseStream, System.Text.Encoding.GetEncoding(CodePage2));
                for (int i = 0; i < BinHeaderLen; i++)
                {
                    bv[i] = br2.ReadInt32();
                    c = BitConverter.GetBytes(bv[i]);
                    System.Array.Reverse(c);
                    iBinHeader[i] = BitConverter.ToInt32(c, 0);
                    int v = i * 2 + 1;
                    BinHeader[v] = BitConverter.ToInt16(c, 0);
                    v = i * 2;
                    BinHeader[v] = BitConverter.ToInt16(c, 2);
                }
                format = BinHeader[12];
                br2.Close();
                br.Close();
                sr.Close();
            }
            #endregion
            //значения расчитаны ручным способом
            if (FileHeaderBytes[3593] == 111 && FileHeaderBytes[3599] == 101)
                return 1; // oe
            if (FileHeaderBytes[3593] == 112 && FileHeaderBytes[3599] == 102)
                return 2; // pf - файл с дубами
            if (FileHeaderBytes[3593] == 115 && FileHeaderBytes[3599] == 105)
                return 5;
            if (FileHeaderBytes[3593] == 116 && FileHeaderBytes[3599] == 106)
                return 6;

            return 0; // iovnp
        }
        /// <summary>
        /// Загружает буфер трасс из файла 
        /// </summary>
        /// <param name="name">файл</param>
        /// <param name="num">первая трасса</param>
        public bool GetBufByTraceNum(string name, long num,bool fon)
        {
            // The file is opened for read and write without sharing, and closed on every way out.
            BinaryReader br = new BinaryReader(File.Open(name, FileMode.Open));
            ArrayList arr = new ArrayList();
            try
            {
                if(num<0){br.Close();return false;}
                // The start is clamped so that a full buffer of Max_Traces fits before the end of
                // the file, and to the first trace when the file holds fewer. This needs
                // NtrasInFile and traceLengthMain to be set beforehand.
                if(num>NtrasInFile-Max_Traces)
                {
                    num=NtrasInFile-Max_Traces;
                }
                if(num<0)num=0;
                long Pos=traceLengthMain*num+FileHeaderBytes.Length;
                if(fon)arr= FonTrasList;
                else arr=TrasList;
                arr.Clear();
                br.BaseStream.Seek(Pos, SeekOrigin.Begin);
                for(int i=0;i<Max_Traces;i++)
                {
                    Trass tr=new Trass();
                    tr.arrSegyStruct = arrSegyStruct;
                    // A failed read, at the end of the file, ends the buffer.
                    if(!tr.Read(br.BaseStream,format,arrSegyStruct)) break;
                    arr.Add(tr);
                }
            }
            catch(Exception Ex)
            {
                br.Close();
                MessageBox.Show(Ex.ToString());
                return false;
            }
            br.Close();
            return true;
        }

    }
}
