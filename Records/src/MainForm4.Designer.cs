using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using App.Strings;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Records
{
    public partial class MainForm4
    {
        public bool ExportCsv(string path_to_save, string filename, string file) // PATH 이름 포맷 
        {
            try
            {
                List<string> head = new List<string>() {StringTable.LookupString103(), StringTable.LookupString636(), StringTable.LookupString104(), StringTable.LookupString637(), StringTable.LookupString638(), StringTable.LookupString639(), StringTable.LookupString640(), StringTable.LookupString641(), StringTable.LookupString642(), StringTable.LookupString643(), StringTable.LookupString442(), StringTable.LookupString281()};
                //행 헤드제목
                string cell = StringTable.LookupString12(); //셀 초기화
                int index = 0; //인덱스 초기화

                if (File.Exists(file)) //파일이 있으면
                {
                    DirectoryInfo di = new DirectoryInfo(path_to_save); //경로를 불러옴
                    FileInfo[] file_array = di.GetFiles(); //경로 내 파일을 불러옴
                    foreach (
                        FileInfo file_name
                        in file_array
                    ) //foreach는 해당하는 배열안의 값만큼 루프. 경로의 파일이름 이름
                    {
                        string list_file = file_name.ToString();
                        if (filename == list_file) //새로운 파일이름과 기존의 파일이름이 일치할경우(경로 내 파일및폴더 하나씩 선택)
                        {
                            file_array[index].Delete(); //기존파일 삭제
                        }

                        index++; //파일객체 넘버링
                    }
                }

                FileStream fs = new FileStream(file, FileMode.OpenOrCreate); //지정경로로 파일 생성
                StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.GetEncoding(StringTable.LookupString644())); //스트림

                string write_data = StringTable.LookupString23();
                for (int column_count = 0; column_count < head.Count(); column_count++) //헤더타이틀 리스팅
                {
                    write_data = write_data + head[column_count].ToString() +
                                 StringTable.LookupString95();
                }

                sw.WriteLine(write_data); //line

                string tsv_text = StringTable.LookupString23();
                for (int row = 0; row < ResultsGrid.Rows.Count; row++) //최초 파일 작성
                {
                    for (int column = 1; column < ResultsGrid.Columns.Count; column++) //컬럼 숫자
                    {
                        string UAQ_name = ResultsGrid.Rows[row].Cells[1].Value.ToString(); //컬럼3 이름
                        string ip_address =
                            ResultsGrid.Rows[row].Cells[3].Value
                                .ToString(); //IP주소를 미리 받아두는 이유는 결과기입칸 Number가 5개 이상인 경우를 대비한 코드

                        if (column == 6) //파일 결과 기입란 작성
                        {
                            for (int number = 0; number < 5; number++) //결과 숫자 카운트
                            {
                                if (column == 6)
                                {
                                    if (ResultsGrid.Rows[row].Cells[column].Value == null)
                                    {
                                        cell = StringTable.LookupString12();
                                    }
                                    else
                                    {
                                        cell = ResultsGrid.Rows[row].Cells[column].Value.ToString();
                                    }

                                    string[] split_word = cell.Split(new char[] {'\r', '\n'}); //\n을 기준으로 배열 만듬
                                    if (split_word.Length > 1) //엔터가 들어가면
                                    {
                                        tsv_text = tsv_text + split_word[0] +
                                                   StringTable.LookupString95(); //배열 수만큼 .
                                    }
                                    else
                                    {
                                        tsv_text = tsv_text + cell +
                                                   StringTable.LookupString95(); //그대로 칸 채움
                                    }
                                }

                                column = column + 1; //다음
                                string result_value =
                                    LookupCellValue(UAQ_name, ip_address,
                                        column); //이름과 주소가 일치하는 문자열 반환

                                if (result_value != StringTable.LookupString23())
                                {
                                    tsv_text = tsv_text + result_value +
                                               StringTable.LookupString95(); //파일 작성
                                }
                            }
                        }
                        else
                        {
                            if (ResultsGrid.Rows[row].Cells[column].Value == null)
                            {
                                cell = StringTable.LookupString12();
                            }
                            else
                            {
                                cell = ResultsGrid.Rows[row].Cells[column].Value.ToString();
                            }

                            string[] split_word2 =
                                cell.Split(new char[]
                                    {'\r', '\n'}); //\r or\n을 basis로 배열 만듬
                            if (split_word2.Length > 1) //엔터가 들어가면
                            {
                                tsv_text = tsv_text + split_word2[0] +
                                           StringTable.LookupString95();
                            }
                            else
                            {
                                tsv_text = tsv_text + cell +
                                           StringTable.LookupString95();
                            }
                        }
                    }

                    tsv_text += StringTable.LookupString38(); //줄바꿈
                }

                sw.WriteLine(tsv_text);
                sw.Flush();
                sw.Close();
                fs.Close();
                return true;
            }
            catch (Exception) //코드 파싱 오류
            {
                return false;
            }
        }
        private bool ExportXlsx(string path_to_save, string filename, string file) // PATH 이름 포맷
        {
            int index = 0;
            bool flag = true;

			if (File.Exists(file))
			{
                DirectoryInfo di = new DirectoryInfo(path_to_save);
                FileInfo[] file_array = di.GetFiles();
                foreach (FileInfo file_name in file_array)
                {
                    string list_file = file_name.ToString();
                    if (filename == list_file)
                    {
                        file_array[index].Delete();
                    }

                    index++;
                }
            }

            IWorkbook workbook = new XSSFWorkbook();
            ISheet oSheet = CreateHeaderSheet(workbook);
            oSheet = FillSheetRows(oSheet);

            using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream, false);
            }

            return flag;
        }
        private ISheet FillSheetRows(ISheet oSheet)
        {
            bool oc = false;
            string cells = StringTable.LookupString23();

            for (int i = 0; i < ResultsGrid.Rows.Count; i++)
            {
                IRow row = oSheet.CreateRow(i + 1);
                for (int j = 1; j < ResultsGrid.Columns.Count; j++)
                {
                    string UAQ_name = ResultsGrid.Rows[i].Cells[1].Value.ToString();
                    string ip_address = ResultsGrid.Rows[i].Cells[3].Value.ToString();

                    oc = false;

                    if (ResultsGrid.Rows[i].Cells[j].Value == null)
                    {
                        cells = StringTable.LookupString23();
                    }
                    else if (useSingleSheetLayout)
                    {
                        if (j == 6)
                        {
                            cells = ResultsGrid.Rows[i].Cells[j].Value.ToString();
                            row.CreateCell(j - 1).SetCellValue(cells);
                            for (int count = 0; count < 5; count++)
                            {
                                j = j + 1;
                                oc = true;
                                cells = LookupCellValue(UAQ_name, ip_address, j);
                                if (cells != StringTable.LookupString23())
                                {
                                    row.CreateCell(j - 1).SetCellValue(cells);
                                }
                            }

                            cells = ResultsGrid.Rows[i].Cells[7].Value.ToString();
                            row.CreateCell(j).SetCellValue(cells);
                        }
                        else
                        {
                            cells = ResultsGrid.Rows[i].Cells[j].Value.ToString();
                        }
                    }
                    else
                    {
                        cells = ResultsGrid.Rows[i].Cells[j].Value.ToString();
                    }

                    if (!oc)
                    {
                        row.CreateCell(j - 1).SetCellValue(cells);
                    }
                }
            }

            return oSheet;
        }
        private string LookupCellValue(string UAQname, string address, int number)
        {
            DualTokenMatcher tokenMatcher = new DualTokenMatcher();
            tokenMatcher.RequiredFirst = UAQname;
            string list = StringTable.LookupString23();

            tokenMatcher.RequiredSecond = ExtractHost(address);

            List<string> sort = pendingRecords.Where(tokenMatcher.ContainsRequiredTokens).ToList();
            string[] word = new string[0];

            foreach (string value in sort)
            {
                word = value.Split('$');
            }

            if (word.Length != 0)
            {
                if (word.Length == 6)
                {
                    list = ResolveSplitValueWithDefault(tokenMatcher.RequiredFirst, word, number);
                }
                else
                {
                    list = ResolveSplitValue(tokenMatcher.RequiredFirst, word, number);
                }
            }

            return list;
        }
        private string ResolveSplitValue(string UAQname, string[] word, int listnum)
        {
            string array = StringTable.LookupString23();
            switch (listnum)
            {
                case 7:
                    array = word[6];
                    break;
                
                case 8:
                    array = word[7];
                    break;

                case 9:
                    array = word[3];
                    break;
                
                case 10:
                    array = word[4];
                    break;
                
                case 11:
                    array = word[5];
                    break;
            }

            return array;
        }
        private string ResolveSplitValueWithDefault(string UAQname, string[] word, int listnum)
        {
            string array = StringTable.LookupString23();

            switch (listnum)
            {
                case 7:
                    array = StringTable.LookupString645();
                    break;

                case 8:
                    array = StringTable.LookupString23();
                    break;
                
                case 9:
                    array = word[3];
                    break;
                
                case 10:
                    array = word[4];
                    break;
                
                case 11:
                    array = word[5];
                    break;
            }

            return array;
        }

        private ISheet CreateHeaderSheet(IWorkbook workbook)
        {
            ISheet sheet = null;
            if (useSingleSheetLayout)
            {
                sheet = workbook.CreateSheet(StringTable.LookupString646());
                IRow head = sheet.CreateRow(0);
                head.CreateCell(0).SetCellValue(StringTable.LookupString103());
                head.CreateCell(1).SetCellValue(StringTable.LookupString636());
                head.CreateCell(2).SetCellValue(StringTable.LookupString104());
                head.CreateCell(3).SetCellValue(StringTable.LookupString637());
                head.CreateCell(4).SetCellValue(StringTable.LookupString638());
                head.CreateCell(5).SetCellValue(StringTable.LookupString639());
                head.CreateCell(6).SetCellValue(StringTable.LookupString640());
                head.CreateCell(7).SetCellValue(StringTable.LookupString641());
                head.CreateCell(8).SetCellValue(StringTable.LookupString642());
                head.CreateCell(9).SetCellValue(StringTable.LookupString643());
                head.CreateCell(10).SetCellValue(StringTable.LookupString442());
                head.CreateCell(11).SetCellValue(StringTable.LookupString281());
            }
            else if (dialogPending)
            {
                sheet = workbook.CreateSheet(StringTable.LookupString647());
                IRow head = sheet.CreateRow(0);
                head.CreateCell(0).SetCellValue(StringTable.LookupString103());
                head.CreateCell(1).SetCellValue(StringTable.LookupString636());
                head.CreateCell(2).SetCellValue(StringTable.LookupString104());
                head.CreateCell(3).SetCellValue(StringTable.LookupString637());
                head.CreateCell(4).SetCellValue(StringTable.LookupString638());
                head.CreateCell(5).SetCellValue(StringTable.LookupString639());
                head.CreateCell(6).SetCellValue(StringTable.LookupString72());
                head.CreateCell(7).SetCellValue(StringTable.LookupString73());
                head.CreateCell(8).SetCellValue(StringTable.LookupString74());
                head.CreateCell(9).SetCellValue(StringTable.LookupString648());
                head.CreateCell(10).SetCellValue(StringTable.LookupString76());
                head.CreateCell(11).SetCellValue(StringTable.LookupString281());
            }
            else
            {
                sheet = workbook.CreateSheet(StringTable.LookupString649());
                IRow head = sheet.CreateRow(0);
                head.CreateCell(0).SetCellValue(StringTable.LookupString103());
                head.CreateCell(1).SetCellValue(StringTable.LookupString636());
                head.CreateCell(2).SetCellValue(StringTable.LookupString104());
                head.CreateCell(3).SetCellValue(StringTable.LookupString637());
                head.CreateCell(4).SetCellValue(StringTable.LookupString638());
                head.CreateCell(5).SetCellValue(StringTable.LookupString639());
                head.CreateCell(6).SetCellValue(StringTable.LookupString281());
            }

            return sheet;
        }

        public void StartBackgroundJobs()
        {
            string folder = StringTable.LookupString650();
            ApplyProfileByCode(folder);
            RunOnUiThread(folder);

            Thread thread = new Thread(new ParameterizedThreadStart(ProcessQueuedFiles));
            thread.Start(folder);
            Thread thread1 = new Thread(new ThreadStart(FinishProcessing));
            thread1.Start();
        }
        public void FinishProcessing()
        {
            do
            {
                Thread.Sleep(500);
            } while (CompletedCount != hostList.Count && !(LastStatus == StringTable.LookupString651()));

            // The controls are the UI thread's.
            InvokeOnUi(() =>
            {
            EnableControls();
            EnableTransferControls();

            clientSockets.Clear(); //TCP 데이터 Clear
			WaitingLabel.Visible = false;
			StatusLabel.Visible = false;
			StatusLabel.Text = StringTable.LookupString23();
            });
            CompletedCount = 0;

            ThrottleActive = false;
            CleanTempDirectory();

            if (shouldExportOnFinish)
            {
                DeleteLocalFile(lastExportPath);
            }
        }
        private void RunOnUiThread(string folder_path)
        {	
	        TextSetter editConfig = new TextSetter();
			editConfig.Owner = this;
			editConfig.Text = folder_path;
			
            if (InvokeRequired)
            {
                Invoke(new Action(editConfig.ShowText));
            }
            else
            {
                ShowStatus((object)editConfig.Text);
            }

            Application.DoEvents();
        }

        public void ProcessQueuedFiles(object timer_data)
        {
            string alt_data = timer_data.ToString();
            CurrentSessionId = GetDeviceType(alt_data);
            int ind = 0;
            do
            {
	            if (hasPendingItem)
	            {
		            hasPendingItem = false;
                    
		            CurrentItemName = hostList[ind];
		            AppendLog(CurrentItemName + StartFlagSuffix);

		            Thread t2 =
			            new Thread(new ParameterizedThreadStart(ConnectToServer));
		            AppendLog(CurrentItemName + DoneFlagSuffix);

		            t2.Start(alt_data);

		            WriteLog(CurrentSessionId, PendingItemKeys[ind], hostList[ind], StringTable.LookupString356());
		            ind++;
	            }
            } while (ind != hostList.Count);
        }

        private string ExtractHost(string str)
        {
            string pos = StringTable.LookupString23();
            string[] newStr = str.Split(new char[] {':'});
            // (Ex) 12:23456 라는 str이 들어오면 12, 23456으로 분리되고 첫 번째 값을 사용
            if (newStr.Length > 1)
            {
                pos = newStr[0];
            }
            else
            {
                pos = newStr[0];
            }

            return pos;
        }
        public int CountCheckedRows()
        {
            int index;
            int cnt = 0;
            string check_idx = eighthColumnIndex.ToString();
            
            foreach (DataGridViewRow row in ResultsGrid.Rows)
            {
                if ((bool) row.Cells[0].EditedFormattedValue)
                {
					string ip_address = row.Cells[3].Value.ToString();
					string plc = row.Cells[1].Value.ToString();
                    index = row.Index;
					string id = index.ToString() + StringTable.LookupString71() + check_idx;

					hostList.Add(ExtractHost(ip_address));
					PendingItemKeys.Add(plc);
					keyList.Add(id);
					cnt++;
                }
            }

            return cnt;
        }
        public void HandleConnection(Socket sock, string key)
        {
            string ip_ad = sock.RemoteEndPoint.ToString();

            string msg = StringTable.LookupString23();
            if (key == StringTable.LookupString23())
            {
                msg = ReceiveMessage(sock); //핸드셰이크 받기
            }
            else
            {
                msg = key; //전달받은 키 사용
            }

            if (msg != StringTable.LookupString23())
            {
                string information = StringTable.LookupString652() + ip_ad + StringTable.LookupString71() + msg;
                receivedMessages.Add(information);

                string send_data = StringTable.LookupString653();
                SendMessage(sock, send_data);
            }
            else
            {
                bool isOk = false;
                int index;
                for (index = 0; index < 3; index++) // 최대 3번까지 HandShake메세지 요청 구현 모듈
                {
                    string HandShake = StringTable.LookupString654(); //Handshake 신호 콜 코드
                    SendMessage(sock, HandShake);
                    msg = ReceiveMessage(sock);
                    if (msg != StringTable.LookupString23())
                    {
                        isOk = true;
                        break;
                    }
                }

                if (isOk) // .HandShake받음
                {
                    string information = StringTable.LookupString652() + ip_ad + StringTable.LookupString71() + msg;
                    receivedMessages.Add(information);
                    string send_data = StringTable.LookupString653();
                    SendMessage(sock, send_data);
                }
                else // .HandShake받지못함
                {
                    string information = StringTable.LookupString655() + ip_ad;
                    receivedMessages.Add(information);
                    string send_data = StringTable.LookupString656();
                    SendMessage(sock, send_data);
                }
            }
        }
        public string ReceiveMessage(Socket sock)
        {
            string result = StringTable.LookupString23();
            byte[] recv = new byte[1024]; //최대  Byte 

            try
            {
                if (sock.Connected)
                {
                    sock.ReceiveTimeout = 10000; //Receive 타임아웃 (10초간 데이터 대기)
                    sock.Receive(recv, 0, recv.Length,
                        SocketFlags.None); //Receive(바이트배열 대상, 배열의 오프셋위치, 배열오프셋으로부터 수신할 최대크기, 수신옵션)
                    result = System.Text.Encoding.UTF8.GetString(recv); //Data Translate, Trim 전
                    string[] task = result.Split(new char[1]); //string word 다음 letter에 null이 들어간 경우

                    if (task[0] == StringTable.LookupString12())
                    {
                        result = StringTable.LookupString23();
                    }
                    else
                    {
                        result = task[0];
                    }
                }
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }

            return result;
        }
        public void CloseConnection(Socket sock)
        {
            string ip_ad = sock.RemoteEndPoint.ToString();
            sock.Shutdown(SocketShutdown
                .Both); //받기와 보내기를 모두 하지 못하게 합니다.
            sock.Disconnect(false); //연결을 해제
            sock.Close(); //원격 호스트에 대한 연결을 닫고 Socket에 할당된 모든 리소스를 해제합니다
            ProcessReceivedMessages();
        }
        public void ProcessReceivedMessages()
        {
	        try
	        {
	        foreach (string value in receivedMessages)
	        {
				 string[] nextinfoMsg = value.Split('$', '\0');
				
	        if (nextinfoMsg[0] == StringTable.LookupString657())
	        {
		        for (int index = 0; index < hostList.Count(); index++)
		        {
			        if (nextinfoMsg[1].Split(':')[0] == hostList[index])
			        {
				        string result = StringTable.LookupString23();
				        if (nextinfoMsg.Length > 5)
				        {
					        result = nextinfoMsg[0] + StringTable.LookupString71() + PendingItemKeys[index] + StringTable.LookupString71() + hostList[index] + StringTable.LookupString658() +
					                 nextinfoMsg[2] + StringTable.LookupString71() + nextinfoMsg[3] + StringTable.LookupString71() + nextinfoMsg[4] +
					                 StringTable.LookupString71() + nextinfoMsg[5];
				        }
				        else
				        {
					        result = nextinfoMsg[0] + StringTable.LookupString71() + PendingItemKeys[index] + StringTable.LookupString71() + hostList[index] + StringTable.LookupString658() +
					                 nextinfoMsg[2] + StringTable.LookupString71() + nextinfoMsg[3];
				        }

				        pendingRecords.Add(result);
				        currentMessage = value;
				        string IncomingMessage = StringTable.LookupString587();
				        WriteLog(IncomingMessage, PendingItemKeys[index], hostList[index], StringTable.LookupString659());
			        }
		        }
	        }
	        else
	        {
		        for (int index = 0; index < hostList.Count(); index++)
		        {
			        if (nextinfoMsg[1].Split(':')[0] == hostList[index])
			        {
				        string timeout = StringTable.LookupString12();
				        string anti = StringTable.LookupString12();
				        string result = nextinfoMsg[0] + StringTable.LookupString71() + PendingItemKeys[index] + StringTable.LookupString71() + hostList[index] +
				                        StringTable.LookupString658() + timeout +
				                        StringTable.LookupString71() + anti;
				        pendingRecords.Add(result);
				        currentMessage = value;
				        string IncomingMessage = StringTable.LookupString587();
				        WriteLog(IncomingMessage, PendingItemKeys[index], hostList[index], StringTable.LookupString659());
			        }
		        }
	        }

	        }
	        }
	        catch (Exception ex)
	        {
		        ShowMessage(ex.Message, StringTable.LookupString23());
		        LogError(ex.Message);
	        }
        }
        public void SetupResultGrid()
        {
	        ResultsGrid.Font = new Font(StringTable.LookupString21(), 10);
	        ResultsGrid.DefaultCellStyle.Font = new Font(StringTable.LookupString21(), 10);

	        DataGridViewCheckBoxColumn oColumn = new DataGridViewCheckBoxColumn();
			oColumn.Width = 120;
	        oColumn.HeaderText = StringTable.LookupString660(); //CheckMark 헤더
	        oColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
	        ResultsGrid.Columns.Insert(0, oColumn);

	        Rectangle uaq_pos = ResultsGrid.GetCellDisplayRectangle(0, -1, false);
	        uaq_pos.X = uaq_pos.Location.X + uaq_pos.Width / 5 - 15;
	        uaq_pos.Y = uaq_pos.Location.Y + uaq_pos.Height / 2 - 8;

	        hiddenColumnCheck = new System.Windows.Forms.CheckBox {BackColor = Color.DimGray};
	        hiddenColumnCheck.Name = StringTable.LookupString661();
	        hiddenColumnCheck.Size = new Size(18, 18);
	        hiddenColumnCheck.Location = uaq_pos.Location;
	        hiddenColumnCheck.CheckedChanged += new EventHandler(OnSelectAllChanged);
	        ResultsGrid.Controls.Add(hiddenColumnCheck);

	        int v = 8;
	        int test = v + 1;
	        columnCount = test;

	        ResultsGrid.ColumnCount = test;
	        ResultsGrid.ColumnHeadersVisible = true;

	        nameColumnIndex = 1;
	        secondColumnIndex = 2;
	        thirdColumnIndex = 3;
	        addressColumn = 4;
	        fifthColumnIndex = 5;
	        sixthColumnIndex = 6;
	        seventhColumnIndex = 7;
	        eighthColumnIndex = 8;

	        ResultsGrid.Columns[nameColumnIndex].Name = StringTable.LookupString103();
	        ResultsGrid.Columns[secondColumnIndex].Name = StringTable.LookupString636();
	        ResultsGrid.Columns[thirdColumnIndex].Name = StringTable.LookupString104();
	        ResultsGrid.Columns[addressColumn].Name = StringTable.LookupString275();
	        ResultsGrid.Columns[fifthColumnIndex].Name = StringTable.LookupString638();
	        ResultsGrid.Columns[sixthColumnIndex].Name = StringTable.LookupString662();
	        ResultsGrid.Columns[seventhColumnIndex].Name = StringTable.LookupString639();
	        ResultsGrid.Columns[eighthColumnIndex].Name = StringTable.LookupString281();
	        ResultsGrid.Columns[sixthColumnIndex].DefaultCellStyle.Font = new Font(StringTable.LookupString663(), 12, FontStyle.Regular);
	        ResultsGrid.Columns[sixthColumnIndex].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
	        for (int target = 1; target < v; target++)
	        {
		        ResultsGrid.Columns[target].Width = 160;
	        }

	        ResultsGrid.Columns[secondColumnIndex].Width = 180;
	        ResultsGrid.Columns[eighthColumnIndex].Width = 200;
	        ResultsGrid.Columns[eighthColumnIndex].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
	        ResultsGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.DimGray;
	        ResultsGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.Snow;
	        ResultsGrid.EnableHeadersVisualStyles = false;
	        ResultsGrid.Columns[0].Frozen = true;
	        ResultsGrid.Columns[nameColumnIndex].Frozen = true;
	        ResultsGrid.Columns[0].Resizable = DataGridViewTriState.False;

        }
        public void LoadSettings()
        {
            serverUrl = StringTable.LookupString664();
            LanguageManager.Load();
            configJson = LanguageManager.GetMergedLanguages();
            if (LanguageManager.LoadErrors != null)
            {
                LogError((StringTable.LookupString665() + LanguageManager.LoadErrors));
                ShowMessage((StringTable.LookupString666()), LanguageManager.LoadErrors);
            }

            currentCultureName = CultureInfo.CurrentCulture.Name;
            DialogTarget = LanguageManager.DetectLanguage();
            LanguageManager.DefaultLanguageCode = DialogTarget; //LCID
            PopulateLanguages();
        }
        private void PopulateLanguages()
        {
            try
            {
                languageBox.Items.Clear();

                foreach (KeyValuePair<string, string> lcid in LanguageManager.GetLanguageList())
                {
                    languageBox.Items.Add(lcid.Value);
                }

                if (!LanguageManager.HasLanguage(DialogTarget))
                {
                    DialogTarget = StringTable.LookupString17();
                }

                LanguageManager.DefaultLanguageCode = DialogTarget;
                isConnected = false;
                ApplyLanguage(DialogTarget);
            }
            catch (Exception ex)
            {
                LogError(StringTable.LookupString667() + ex.Message);
            }
        }
        private void ClearSheetItems()
        {
            sheetBox.Items.Clear();
            sheetBox.Text = defaultSheetName;
        }
        private void AddSheetItem(string text) //Control
        {
	        sheetBox.Items.Add(text);
            if (sheetBox.SelectedIndex < 0 && sheetBox.Text == StringTable.LookupString23())
            {
                sheetBox.Text = defaultSheetName;
            }
        }
        private void ApplyLanguage(string language_key)
        {
            if (!(LoadLanguageTexts(language_key) & ApplyTranslations(language_key)))
            {
                LogError((StringTable.LookupString668() + language_key));
	            if (language_key != StringTable.LookupString17())
	            {
		            DialogTarget = StringTable.LookupString17();
		            LanguageManager.DefaultLanguageCode = StringTable.LookupString17();

		            LoadLanguageTexts(StringTable.LookupString17());
		            ApplyTranslations(StringTable.LookupString17());
	            }
            }
        }
        public bool LoadLanguageTexts(string language_key)
        {
            bool retVal = true;
            channelState.LoadSource(serverUrl);
            channelState.FillSecondaryStrings(language_key);

            try
            {
                caption30 = channelState.SecondaryStrings[StringTable.LookupString669()];
                valueBox20.Text = channelState.SecondaryStrings[StringTable.LookupString670()].Replace(StringTable.LookupString12(), StringTable.LookupString38());
                EmptyNoticeLabel.Text = channelState.SecondaryStrings[StringTable.LookupString671()];
                languageBox.Text = channelState.SecondaryStrings[StringTable.LookupString672()];
                exportButton.Text = channelState.SecondaryStrings[StringTable.LookupString673()];
                hostLabel.Text = channelState.SecondaryStrings[StringTable.LookupString674()];
                countLabel.Text = channelState.SecondaryStrings[StringTable.LookupString675()];
                sheetBox.Text = channelState.SecondaryStrings[StringTable.LookupString676()];
                defaultSheetName = channelState.SecondaryStrings[StringTable.LookupString677()];
                valueBox21.Text = channelState.SecondaryStrings[StringTable.LookupString678()];
                subtitleLabel.Text = channelState.SecondaryStrings[StringTable.LookupString679()];
                fileMenuItem.Text = channelState.SecondaryStrings[StringTable.LookupString680()];
                helpMenuItem.Text = channelState.SecondaryStrings[StringTable.LookupString681()];
                valueBox18.Text = channelState.SecondaryStrings[StringTable.LookupString682()];
                valueBox19.Text = channelState.SecondaryStrings[StringTable.LookupString683()];
                groupBox04.Text = channelState.SecondaryStrings[StringTable.LookupString684()];
                valueBox12.Text = channelState.SecondaryStrings[StringTable.LookupString685()];
                valueBox14.Text = channelState.SecondaryStrings[StringTable.LookupString686()];
                valueBox16.Text = channelState.SecondaryStrings[StringTable.LookupString687()];
                caption01 = channelState.SecondaryStrings[StringTable.LookupString688()];
                caption02 = channelState.SecondaryStrings[StringTable.LookupString689()];
                caption03 = channelState.SecondaryStrings[StringTable.LookupString690()];
                PendingStatusText = channelState.SecondaryStrings[StringTable.LookupString691()];
                caption06 = channelState.SecondaryStrings[StringTable.LookupString692()];
                caption07 = channelState.SecondaryStrings[StringTable.LookupString693()];
                caption08 = channelState.SecondaryStrings[StringTable.LookupString694()];
                caption09 = channelState.SecondaryStrings[StringTable.LookupString695()];
                caption10 = channelState.SecondaryStrings[StringTable.LookupString696()];
                caption11 = channelState.SecondaryStrings[StringTable.LookupString697()];
                ReadFailedMessage = channelState.SecondaryStrings[StringTable.LookupString698()];
                caption13 = channelState.SecondaryStrings[StringTable.LookupString699()];
                caption15 = channelState.SecondaryStrings[StringTable.LookupString700()];
                caption16 = channelState.SecondaryStrings[StringTable.LookupString267()];
                caption17 = channelState.SecondaryStrings[StringTable.LookupString701()];
                caption18 = channelState.SecondaryStrings[StringTable.LookupString702()];
                caption19 = channelState.SecondaryStrings[StringTable.LookupString703()];
                caption20 = channelState.SecondaryStrings[StringTable.LookupString704()];
                caption21 = channelState.SecondaryStrings[StringTable.LookupString705()];
                caption23 = channelState.SecondaryStrings[StringTable.LookupString706()];
                caption24 = channelState.SecondaryStrings[StringTable.LookupString707()];
                caption25 = channelState.SecondaryStrings[StringTable.LookupString265()];
                caption26 = channelState.SecondaryStrings[StringTable.LookupString266()];
                caption27 = channelState.SecondaryStrings[StringTable.LookupString708()];
                caption29 = channelState.SecondaryStrings[StringTable.LookupString709()];
                caption28 = channelState.SecondaryStrings[StringTable.LookupString710()];
                WriteFailedMessage = channelState.SecondaryStrings[StringTable.LookupString711()];
                caption22 = channelState.SecondaryStrings[StringTable.LookupString712()];
                StatusReporter.Text = channelState.SecondaryStrings[StringTable.LookupString686()];
                valueBox17.Text = channelState.SecondaryStrings[StringTable.LookupString713()];
                valueBox08.Text = channelState.SecondaryStrings[StringTable.LookupString714()].Replace(StringTable.LookupString12(), StringTable.LookupString38());
                caption31 = channelState.SecondaryStrings[StringTable.LookupString715()];
                caption32 = channelState.SecondaryStrings[StringTable.LookupString716()];
                caption33 = channelState.SecondaryStrings[StringTable.LookupString717()];
                caption34 = channelState.SecondaryStrings[StringTable.LookupString718()];
                valueBox09.Text = channelState.SecondaryStrings[StringTable.LookupString719()];
                groupBox05.Text = channelState.SecondaryStrings[StringTable.LookupString720()];
                ProcessErrorText = channelState.SecondaryStrings[StringTable.LookupString264()];
                // Messages that neither label set carries: the entry under the field's own name.
                SuccessMessage = LanguageManager.TranslateFrom(language_key, nameof(SuccessMessage));
                FailureMessage = LanguageManager.TranslateFrom(language_key, nameof(FailureMessage));
                PendingFilePath = LanguageManager.TranslateFrom(language_key, nameof(PendingFilePath));
                dB = LanguageManager.TranslateFrom(language_key, nameof(dB));
                Dr = LanguageManager.TranslateFrom(language_key, nameof(Dr));
                noSelectionMessage = LanguageManager.TranslateFrom(language_key, nameof(noSelectionMessage));
                unsupportedTypeMessage = LanguageManager.TranslateFrom(language_key, nameof(unsupportedTypeMessage));
                emptyListMessage = LanguageManager.TranslateFrom(language_key, nameof(emptyListMessage));

                if (language_key == StringTable.LookupString721() || language_key == StringTable.LookupString722())
                {
                    tabPage01.Text = StringTable.LookupString723() + channelState.SecondaryStrings[StringTable.LookupString724()] + StringTable.LookupString723();
                    tabPageOne.Text = StringTable.LookupString725() + channelState.SecondaryStrings[StringTable.LookupString726()] + StringTable.LookupString725();
                    tabPageTwo.Text = StringTable.LookupString725() + channelState.SecondaryStrings[StringTable.LookupString727()] + StringTable.LookupString725();
                    tabPageThree.Text = StringTable.LookupString725() + channelState.SecondaryStrings[StringTable.LookupString728()] + StringTable.LookupString725();
                }
                else
                {
                    tabPage01.Text = StringTable.LookupString729() + channelState.SecondaryStrings[StringTable.LookupString724()] + StringTable.LookupString729();
                    tabPageOne.Text = StringTable.LookupString729() + channelState.SecondaryStrings[StringTable.LookupString726()] + StringTable.LookupString729();
                    tabPageTwo.Text = StringTable.LookupString729() + channelState.SecondaryStrings[StringTable.LookupString727()] + StringTable.LookupString729();
                    tabPageThree.Text = StringTable.LookupString729() + channelState.SecondaryStrings[StringTable.LookupString728()] + StringTable.LookupString729();
                }
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Creates the controls MainForm4.cs declares, lays them out and attaches the handlers of
        /// the screen. Captions start as the control names; Translate and LoadLanguageTexts set
        /// the texts of the current language.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();

            fileMenuItem = new ToolStripMenuItem { Name = nameof(fileMenuItem), Text = nameof(fileMenuItem) };
            fileMenuItem.Click += OnStoreRefresh;
            helpMenuItem = new ToolStripMenuItem { Name = nameof(helpMenuItem), Text = nameof(helpMenuItem) };
            helpMenuItem.Click += OnLaunchClick;
            ClientLabel = new ToolStripMenuItem { Name = nameof(ClientLabel), Text = nameof(ClientLabel) };
            ClientLabel.Click += OnCompareListClick;
            fN = new MenuStrip { Name = nameof(fN) };
            fN.Items.AddRange(new ToolStripItem[] { fileMenuItem, helpMenuItem, ClientLabel });

            hostLabel = new ToolStripLabel { Name = nameof(hostLabel), Text = nameof(hostLabel) };
            countLabel = new ToolStripLabel { Name = nameof(countLabel), Text = nameof(countLabel) };
            sheetLabel = new ToolStripLabel { Name = nameof(sheetLabel), Text = nameof(sheetLabel) };
            separator1 = new ToolStripSeparator();
            separator2 = new ToolStripSeparator();
            separator3 = new ToolStripSeparator();
            separator4 = new ToolStripSeparator();
            languageBox = new ToolStripComboBox { Name = nameof(languageBox), DropDownStyle = ComboBoxStyle.DropDownList };
            sheetBox = new ToolStripComboBox { Name = nameof(sheetBox) };
            exportButton = new ToolStripButton { Name = nameof(exportButton), Text = nameof(exportButton) };
            // The device list with the last results, through the LookupString629 export.
            exportButton.Click += (sender, e) => HandleExportChoice(true, StringTable.LookupString629());
            splitButton = new ToolStripSplitButton { Name = nameof(splitButton), Text = nameof(splitButton) };
            splitButton.ButtonClick += OpenSettingsDialog;
            toolStrip = new ToolStrip { Name = nameof(toolStrip) };
            toolStrip.Items.AddRange(new ToolStripItem[] { hostLabel, countLabel, separator1, languageBox, separator2, sheetLabel, sheetBox, separator3, exportButton, separator4, splitButton });

            // Device list: discovery settings on top, the job buttons on the right.
            ResultsGrid = new DataGridView { Name = nameof(ResultsGrid), Dock = DockStyle.Fill };
            WaitingLabel = NewLabel(nameof(WaitingLabel), 20, 20);
            StatusLabel = NewLabel(nameof(StatusLabel), 20, 50);
            EmptyNoticeLabel = NewLabel(nameof(EmptyNoticeLabel), 20, 80);
            WaitingLabel.Visible = StatusLabel.Visible = EmptyNoticeLabel.Visible = false;
            mainPanel = new Panel { Name = nameof(mainPanel), Dock = DockStyle.Fill };
            mainPanel.Controls.AddRange(new Control[] { WaitingLabel, StatusLabel, EmptyNoticeLabel, ResultsGrid });
            scanButton = new Button { Name = nameof(scanButton), Text = nameof(scanButton), Location = new Point(8, 8), Size = new Size(110, 30) };
            scanButton.Click += OnScanClicked;
            actionButton = new Button { Name = nameof(actionButton), Text = nameof(actionButton), Location = new Point(126, 8), Size = new Size(110, 30) };
            actionButton.Click += OnStartScanClick;
            label01 = NewLabel(nameof(label01), 250, 14);
            intervalTextBox = new TextBox { Name = nameof(intervalTextBox), Location = new Point(330, 11), Width = 70 };
            label02 = NewLabel(nameof(label02), 420, 14);
            fileNameBox = new TextBox { Name = nameof(fileNameBox), Location = new Point(500, 11), Width = 420, ReadOnly = true };
            statusLabel = NewLabel(nameof(statusLabel), 940, 14);
            buttonPanel = new Panel { Name = nameof(buttonPanel), Dock = DockStyle.Top, Height = 46 };
            buttonPanel.Controls.AddRange(new Control[] { scanButton, actionButton, label01, intervalTextBox, label02, fileNameBox, statusLabel });
            groupBox04 = NewGroup(nameof(groupBox04), 0, 0);
            valueBox12 = NewButton(groupBox04, nameof(valueBox12), OnUploadClick);
            valueBox14 = NewButton(groupBox04, nameof(valueBox14), OnSyncClick);
            valueBox16 = NewButton(groupBox04, nameof(valueBox16), OnRetryClick);
            groupBox05 = NewGroup(nameof(groupBox05), 0, 1);
            valueBox08 = NewButton(groupBox05, nameof(valueBox08), OnStartClick);
            valueBox09 = NewButton(groupBox05, nameof(valueBox09), OnTick);
            valueBox17 = NewButton(groupBox05, nameof(valueBox17), OnBackupClick);
            panel01 = new Panel { Name = nameof(panel01), Dock = DockStyle.Right, Width = 250, AutoScroll = true };
            panel01.Controls.AddRange(new Control[] { groupBox04, groupBox05 });
            tabPage01 = NewPage(nameof(tabPage01), mainPanel, panel01, buttonPanel);

            // Configuration, update and result jobs.
            groupBox01 = NewGroup(nameof(groupBox01), 0, 0);
            valueBox18 = NewButton(groupBox01, nameof(valueBox18), OnBackupClick2);
            valueBox19 = NewButton(groupBox01, nameof(valueBox19), OnStartClick3);
            valueBox01 = NewButton(groupBox01, nameof(valueBox01), OnImportTextClick);
            valueBox02 = NewButton(groupBox01, nameof(valueBox02), OnImportJsonClick);
            groupBox02 = NewGroup(nameof(groupBox02), 1, 0);
            valueBox20 = NewButton(groupBox02, nameof(valueBox20), ClearFlagAndStart);
            valueBox21 = NewButton(groupBox02, nameof(valueBox21), OnUpdateClicked);
            valueBox03 = NewButton(groupBox02, nameof(valueBox03), OnExportWorkbookClick);
            valueBox04 = NewButton(groupBox02, nameof(valueBox04), OnAccessAddressClick);
            groupBox03 = NewGroup(nameof(groupBox03), 2, 0);
            StatusReporter = NewButton(groupBox03, nameof(StatusReporter), OnCheckClick);
            valueBox10 = NewButton(groupBox03, nameof(valueBox10), OnPdfReportClick);
            valueBox06 = NewButton(groupBox03, nameof(valueBox06), null);
            groupBox06 = NewGroup(nameof(groupBox06), 3, 0);
            valueBox15 = NewButton(groupBox06, nameof(valueBox15), OnBackupClick3);
            valueBox07 = NewButton(groupBox06, nameof(valueBox07), null);
            valueBox13 = NewButton(groupBox06, nameof(valueBox13), null);
            tabPageOne = NewPage(nameof(tabPageOne), groupBox01, groupBox02, groupBox03, groupBox06);

            groupBox08 = NewGroup(nameof(groupBox08), 0, 0);
            okButton = NewButton(groupBox08, nameof(okButton), OnVerifyClick);
            valueBox22 = NewButton(groupBox08, nameof(valueBox22), OnReviewCertificatesClick);
            valueBox23 = NewButton(groupBox08, nameof(valueBox23), OnStatusGridClick);
            groupBox09 = NewGroup(nameof(groupBox09), 1, 0);
            valueBox24 = NewButton(groupBox09, nameof(valueBox24), OnRestoreCertificateClick);
            valueBox25 = NewButton(groupBox09, nameof(valueBox25), null);
            groupBox10 = NewGroup(nameof(groupBox10), 2, 0);
            valueBox26 = NewButton(groupBox10, nameof(valueBox26), null);
            valueBox27 = NewButton(groupBox10, nameof(valueBox27), null);
            groupBox11 = NewGroup(nameof(groupBox11), 3, 0);
            valueBox28 = NewButton(groupBox11, nameof(valueBox28), null);
            tabPageTwo = NewPage(nameof(tabPageTwo), groupBox08, groupBox09, groupBox10, groupBox11);

            groupBox12 = NewGroup(nameof(groupBox12), 0, 0);
            valueBox29 = NewButton(groupBox12, nameof(valueBox29), null);
            valueBox30 = NewButton(groupBox12, nameof(valueBox30), null);
            groupBox13 = NewGroup(nameof(groupBox13), 1, 0);
            valueBox31 = NewButton(groupBox13, nameof(valueBox31), null);
            valueBox32 = NewButton(groupBox13, nameof(valueBox32), null);
            valueBox33 = NewButton(groupBox13, nameof(valueBox33), null);
            valueBox34 = NewButton(groupBox13, nameof(valueBox34), null);
            valueBox35 = NewButton(groupBox13, nameof(valueBox35), null);
            valueBox36 = NewButton(groupBox13, nameof(valueBox36), null);
            groupBox14 = NewGroup(nameof(groupBox14), 2, 0);
            valueBox37 = NewButton(groupBox14, nameof(valueBox37), null);
            groupBox15 = NewGroup(nameof(groupBox15), 3, 0);
            valueBox38 = NewButton(groupBox15, nameof(valueBox38), null);
            tabPageThree = NewPage(nameof(tabPageThree), groupBox12, groupBox13, groupBox14, groupBox15);

            // Settings: scheduler, options and the settings-category push.
            settingsGroup = NewGroup(nameof(settingsGroup), 0, 0);
            connectionConfig = NewButton(settingsGroup, nameof(connectionConfig), OnOpenSettings);
            valueBox39 = NewButton(settingsGroup, nameof(valueBox39), RefreshOnEvent);
            optionsGroup = NewGroup(nameof(optionsGroup), 1, 0);
            optionOneCheck = new CheckBox { Name = nameof(optionOneCheck), Text = nameof(optionOneCheck), Location = new Point(10, 22), AutoSize = true };
            optionTwoCheck = new CheckBox { Name = nameof(optionTwoCheck), Text = nameof(optionTwoCheck), Location = new Point(10, 48), AutoSize = true };
            protocolCombo = new ComboBox { Name = nameof(protocolCombo), Location = new Point(10, 76), Width = 210 };
            sheetSelector = new ComboBox { Name = nameof(sheetSelector), Location = new Point(10, 106), Width = 210 };
            inputTextBox = new TextBox { Name = nameof(inputTextBox), Location = new Point(10, 136), Width = 210 };
            runButton = new Button { Name = nameof(runButton), Text = nameof(runButton), Location = new Point(10, 166), Size = new Size(210, 34) };
            runButton.Click += OnRunRequested;
            optionsGroup.Controls.AddRange(new Control[] { optionOneCheck, optionTwoCheck, protocolCombo, sheetSelector, inputTextBox, runButton });
            optionsGroup.Height = 212;
            groupBox16 = NewGroup(nameof(groupBox16), 2, 0);
            groupBox17 = NewGroup(nameof(groupBox17), 3, 0);
            tabPageFour = NewPage(nameof(tabPageFour), settingsGroup, optionsGroup, groupBox16, groupBox17);

            // Result text, folders and the filtered view.
            textBox01 = new TextBox { Name = nameof(textBox01), Location = new Point(8, 8), Size = new Size(600, 60), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            textBox01.KeyPress += SuppressKeyPress;
            textBox01.KeyDown += HandleKeyDownCopy;
            checkBox01 = new CheckBox { Name = nameof(checkBox01), Text = nameof(checkBox01), Location = new Point(620, 8), AutoSize = true };
            label03 = NewLabel(nameof(label03), 620, 40);
            panel02 = new Panel { Name = nameof(panel02), Dock = DockStyle.Top, Height = 76 };
            panel02.Controls.AddRange(new Control[] { textBox01, checkBox01, label03 });
            label04 = NewLabel(nameof(label04), 8, 12);
            outputFolderBox = new TextBox { Name = nameof(outputFolderBox), Location = new Point(100, 9), Width = 420, ReadOnly = true };
            label05 = NewLabel(nameof(label05), 540, 12);
            fY = new TextBox { Name = nameof(fY), Location = new Point(630, 9), Width = 420, ReadOnly = true };
            panel03 = new Panel { Name = nameof(panel03), Dock = DockStyle.Top, Height = 40 };
            panel03.Controls.AddRange(new Control[] { label04, outputFolderBox, label05, fY });
            filteredGrid = new DataGridView { Name = nameof(filteredGrid), Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            tabPage02 = NewPage(nameof(tabPage02), filteredGrid, panel03, panel02);

            mainTabs = new TabControl { Name = nameof(mainTabs), Dock = DockStyle.Fill };
            mainTabs.TabPages.AddRange(new TabPage[] { tabPage01, tabPageOne, tabPageTwo, tabPageThree, tabPageFour, tabPage02 });

            listBox01 = new ListBox { Name = nameof(listBox01), Dock = DockStyle.Bottom, Height = 110, HorizontalScrollbar = true };
            splitter = new Splitter { Name = nameof(splitter), Dock = DockStyle.Bottom };
            subtitleLabel = new Label { Name = nameof(subtitleLabel), Text = nameof(subtitleLabel), Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft };
            // Ctrl + left click here asks for the key that ends the usage-time trial.
            subtitleLabel.MouseClick += HandleCtrlLeftClick;

            pollTimer = new System.Windows.Forms.Timer(components) { Interval = 1000 };
            pollTimer.Tick += OnTimerTick;
            refreshTimer = new System.Windows.Forms.Timer(components);
            GA = new System.Windows.Forms.Timer(components);
            GA.Tick += OnPollTimerTick;
            gridContextMenu = new ContextMenuStrip(components) { Name = nameof(gridContextMenu) };
            contextMenu = new ContextMenuStrip(components) { Name = nameof(contextMenu) };
            toolTip = new ToolTip(components);
            hintToolTip = new ToolTip(components);

            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1280, 800);
            Controls.Add(mainTabs);
            Controls.Add(splitter);
            Controls.Add(listBox01);
            Controls.Add(subtitleLabel);
            Controls.Add(toolStrip);
            Controls.Add(fN);
            MainMenuStrip = fN;
            Name = nameof(MainForm4);
            Text = Name;
            StartPosition = FormStartPosition.CenterScreen;
            Load += OnFormLoad;
            FormClosing += OnFormClosing;
            ResumeLayout(false);
            PerformLayout();
        }

        private ThemedButton NewButton(GroupBox group, string name, EventHandler click)
        {
            ThemedButton button = new ThemedButton { Name = name, Text = name, Location = new Point(10, 22 + 40 * group.Controls.Count), Size = new Size(210, 34) };
            if (click != null)
            {
                button.Click += click;
            }
            group.Controls.Add(button);
            group.Height = 34 + 40 * group.Controls.Count;
            return button;
        }

        private static GroupBox NewGroup(string name, int column, int row)
        {
            return new GroupBox { Name = name, Text = name, Location = new Point(10 + 240 * column, 10 + 190 * row), Size = new Size(230, 34) };
        }

        private static Label NewLabel(string name, int x, int y)
        {
            return new Label { Name = name, Text = name, Location = new Point(x, y), AutoSize = true };
        }

        private static TabPage NewPage(string name, params Control[] controls)
        {
            TabPage page = new TabPage { Name = name, Text = name, UseVisualStyleBackColor = true };
            page.Controls.AddRange(controls);
            return page;
        }
    }
}
