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
        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern bool EnumWindows(WindowEnumProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", EntryPoint = "GetWindow")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextLength")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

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
            DualTokenMatcher npiDataShift = new DualTokenMatcher();
            npiDataShift.RequiredFirst = UAQname;
            string list = StringTable.LookupString23();

            npiDataShift.RequiredSecond = ExtractHost(address);

            List<string> sort = pendingRecords.Where(npiDataShift.ContainsRequiredTokens).ToList();
            string[] word = new string[0];

            foreach (string value in sort)
            {
                word = value.Split('$');
            }

            if (word.Length != 0)
            {
                if (word.Length == 6)
                {
                    list = ResolveSplitValueWithDefault(npiDataShift.RequiredFirst, word, number);
                }
                else
                {
                    list = ResolveSplitValue(npiDataShift.RequiredFirst, word, number);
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

            EnableControls();
            EnableTransferControls();

            clientSockets.Clear(); //TCP 데이터 Clear
			WaitingLabel.Visible = false;
			StatusLabel.Visible = false;
			StatusLabel.Text = StringTable.LookupString23();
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
                ApplyFolder((object)editConfig.Text);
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
	        hiddenColumnCheck.CheckedChanged += new EventHandler(OnHeaderCheckedChanged);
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
                caption30 = channelState.SecondaryStrings()[StringTable.LookupString669()];
                valueBox20.Text = channelState.SecondaryStrings()[StringTable.LookupString670()].Replace(StringTable.LookupString12(), StringTable.LookupString38());
                EmptyNoticeLabel.Text = channelState.SecondaryStrings()[StringTable.LookupString671()];
                languageBox.Text = channelState.SecondaryStrings()[StringTable.LookupString672()];
                exportButton.Text = channelState.SecondaryStrings()[StringTable.LookupString673()];
                hostLabel.Text = channelState.SecondaryStrings()[StringTable.LookupString674()];
                countLabel.Text = channelState.SecondaryStrings()[StringTable.LookupString675()];
                sheetBox.Text = channelState.SecondaryStrings()[StringTable.LookupString676()];
                defaultSheetName = channelState.SecondaryStrings()[StringTable.LookupString677()];
                valueBox21.Text = channelState.SecondaryStrings()[StringTable.LookupString678()];
                subtitleLabel.Text = channelState.SecondaryStrings()[StringTable.LookupString679()];
                fileMenuItem.Text = channelState.SecondaryStrings()[StringTable.LookupString680()];
                helpMenuItem.Text = channelState.SecondaryStrings()[StringTable.LookupString681()];
                valueBox18.Text = channelState.SecondaryStrings()[StringTable.LookupString682()];
                valueBox19.Text = channelState.SecondaryStrings()[StringTable.LookupString683()];
                groupBox04.Text = channelState.SecondaryStrings()[StringTable.LookupString684()];
                valueBox12.Text = channelState.SecondaryStrings()[StringTable.LookupString685()];
                valueBox14.Text = channelState.SecondaryStrings()[StringTable.LookupString686()];
                valueBox16.Text = channelState.SecondaryStrings()[StringTable.LookupString687()];
                caption01 = channelState.SecondaryStrings()[StringTable.LookupString688()];
                caption02 = channelState.SecondaryStrings()[StringTable.LookupString689()];
                caption03 = channelState.SecondaryStrings()[StringTable.LookupString690()];
                PendingStatusText = channelState.SecondaryStrings()[StringTable.LookupString691()];
                caption06 = channelState.SecondaryStrings()[StringTable.LookupString692()];
                caption07 = channelState.SecondaryStrings()[StringTable.LookupString693()];
                caption08 = channelState.SecondaryStrings()[StringTable.LookupString694()];
                caption09 = channelState.SecondaryStrings()[StringTable.LookupString695()];
                caption10 = channelState.SecondaryStrings()[StringTable.LookupString696()];
                caption11 = channelState.SecondaryStrings()[StringTable.LookupString697()];
                ReadFailedMessage = channelState.SecondaryStrings()[StringTable.LookupString698()];
                caption13 = channelState.SecondaryStrings()[StringTable.LookupString699()];
                caption15 = channelState.SecondaryStrings()[StringTable.LookupString700()];
                caption16 = channelState.SecondaryStrings()[StringTable.LookupString267()];
                caption17 = channelState.SecondaryStrings()[StringTable.LookupString701()];
                caption18 = channelState.SecondaryStrings()[StringTable.LookupString702()];
                caption19 = channelState.SecondaryStrings()[StringTable.LookupString703()];
                caption20 = channelState.SecondaryStrings()[StringTable.LookupString704()];
                caption21 = channelState.SecondaryStrings()[StringTable.LookupString705()];
                caption23 = channelState.SecondaryStrings()[StringTable.LookupString706()];
                caption24 = channelState.SecondaryStrings()[StringTable.LookupString707()];
                caption25 = channelState.SecondaryStrings()[StringTable.LookupString265()];
                caption26 = channelState.SecondaryStrings()[StringTable.LookupString266()];
                caption27 = channelState.SecondaryStrings()[StringTable.LookupString708()];
                caption29 = channelState.SecondaryStrings()[StringTable.LookupString709()];
                caption28 = channelState.SecondaryStrings()[StringTable.LookupString710()];
                WriteFailedMessage = channelState.SecondaryStrings()[StringTable.LookupString711()];
                caption22 = channelState.SecondaryStrings()[StringTable.LookupString712()];
                StatusReporter.Text = channelState.SecondaryStrings()[StringTable.LookupString686()];
                valueBox17.Text = channelState.SecondaryStrings()[StringTable.LookupString713()];
                valueBox08.Text = channelState.SecondaryStrings()[StringTable.LookupString714()].Replace(StringTable.LookupString12(), StringTable.LookupString38());
                caption31 = channelState.SecondaryStrings()[StringTable.LookupString715()];
                caption32 = channelState.SecondaryStrings()[StringTable.LookupString716()];
                caption33 = channelState.SecondaryStrings()[StringTable.LookupString717()];
                caption34 = channelState.SecondaryStrings()[StringTable.LookupString718()];
                valueBox09.Text = channelState.SecondaryStrings()[StringTable.LookupString719()];
                groupBox05.Text = channelState.SecondaryStrings()[StringTable.LookupString720()];
                ProcessErrorText = channelState.SecondaryStrings()[StringTable.LookupString264()];

                if (language_key == StringTable.LookupString721() || language_key == StringTable.LookupString722())
                {
                    tabPage01.Text = StringTable.LookupString723() + channelState.SecondaryStrings()[StringTable.LookupString724()] + StringTable.LookupString723();
                    tabPageOne.Text = StringTable.LookupString725() + channelState.SecondaryStrings()[StringTable.LookupString726()] + StringTable.LookupString725();
                    tabPageTwo.Text = StringTable.LookupString725() + channelState.SecondaryStrings()[StringTable.LookupString727()] + StringTable.LookupString725();
                    tabPageThree.Text = StringTable.LookupString725() + channelState.SecondaryStrings()[StringTable.LookupString728()] + StringTable.LookupString725();
                }
                else
                {
                    tabPage01.Text = StringTable.LookupString729() + channelState.SecondaryStrings()[StringTable.LookupString724()] + StringTable.LookupString729();
                    tabPageOne.Text = StringTable.LookupString729() + channelState.SecondaryStrings()[StringTable.LookupString726()] + StringTable.LookupString729();
                    tabPageTwo.Text = StringTable.LookupString729() + channelState.SecondaryStrings()[StringTable.LookupString727()] + StringTable.LookupString729();
                    tabPageThree.Text = StringTable.LookupString729() + channelState.SecondaryStrings()[StringTable.LookupString728()] + StringTable.LookupString729();
                }
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
