/*
 * Settings page for the game resolution. The user picks a preset or types a width and height, and
 * the preset list and both text boxes are kept in sync through the updating flag. Switcher state
 * comes from ResolutionManager on worker threads. The page can enable, save or disable the
 * switcher, or run a 15-second trial through Engine "preview" with an on-screen countdown.
 * InitializeAsync must be awaited after construction, because until it has read the state
 * successfully, save and test stay disabled. RefreshView derives every button state and the
 * feedback text from the fields, so each change of state ends with a call to it.
 */
using System;
using System.Windows.Forms;

namespace BELDERIA
{
    internal sealed class ResolutionPage : SettingsPage
    {
        private readonly SurfacePanel card;
        private readonly Label section,widthLabel,heightLabel,caption;
        private readonly ComboBox presets;
        private readonly TextBox widthBox,heightBox;
        private readonly Panel widthField,heightField;
        private readonly DisplayPreview preview;
        private readonly ActionButton disable,save;
        /// <summary>
        /// updating stops ChoosePreset and EditDimensions from triggering each other, and busy
        /// blocks new actions while background work runs. saved holds the installed "WIDTHxHEIGHT",
        /// and a non-null notice overrides the normal feedback text.
        /// </summary>
        private bool updating,busy;private string saved,notice;
        /// <summary>
        /// stateKnown becomes true only after a successful status read and is cleared when a later
        /// read fails.
        /// </summary>
        private bool installed,needsUpgrade,stateKnown;
        /// <summary>
        /// testId is the token of the running trial, or null when none is running. ending stops a
        /// second end request from being sent.
        /// </summary>
        private string testId;private bool ending;
        private readonly ActionButton testMode=new ActionButton("Тест на 15 секунд",ButtonStyle.Tonal);
        /// <summary>
        /// The 180 ms tick only refreshes the countdown text. elapsed measures real time since the
        /// trial reported STARTED.
        /// </summary>
        private readonly System.Windows.Forms.Timer countdown=new System.Windows.Forms.Timer{Interval=180};
        private readonly System.Diagnostics.Stopwatch elapsed=new System.Diagnostics.Stopwatch();

        internal ResolutionPage(MainForm host):base(host,"Разрешение экрана","Выберите разрешение, которое BELDERIA будет включать при входе в Stalzone.")
        {
            preview=new DisplayPreview();card=new SurfacePanel{BackColor=Theme.Surface};
            section=MainForm.Label("Игровое разрешение",15F,true);caption=MainForm.Label("Готовый режим",10F,true,true);
            presets=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,DrawMode=DrawMode.OwnerDrawFixed,FlatStyle=FlatStyle.Flat,BackColor=Theme.Higher,ForeColor=Theme.Ink,Font=Theme.Font(11F),AccessibleName="Готовый режим",IntegralHeight=false,DropDownHeight=300};
            // Adds one item per preset in order, then a final custom item. Index
            // ResolutionPresets.Values.Length therefore always means a custom size.
            presets.DrawItem+=DrawPreset;foreach(var p in ResolutionPresets.Values){string ratio=p.Ratio=="-"?"":"   ·   "+p.Ratio;presets.Items.Add(p.Width+" × "+p.Height+ratio);}presets.Items.Add("Своё разрешение");
            widthLabel=MainForm.Label("Ширина, пикс.",10F,true,true);heightLabel=MainForm.Label("Высота, пикс.",10F,true,true);
            widthField=Input("Ширина в пикселях",out widthBox);heightField=Input("Высота в пикселях",out heightBox);
            card.Controls.AddRange(new Control[]{section,caption,presets,widthLabel,heightLabel,widthField,heightField});Controls.AddRange(new Control[]{preview,card});
            disable=new ActionButton("Отключить");save=new ActionButton("Включить",ButtonStyle.Filled);Actions.Controls.AddRange(new Control[]{disable,save});
            presets.SelectedIndexChanged+=(s,e)=>ChoosePreset();widthBox.TextChanged+=(s,e)=>EditDimensions();heightBox.TextChanged+=(s,e)=>EditDimensions();
            // Setting SelectedIndex to 0 runs ChoosePreset, which fills both boxes with the first
            // preset and clears the notice, so the reading notice is set after it. busy stays true
            // until InitializeAsync finishes.
            disable.Click+=async(s,e)=>await ApplyAsync(false);save.Click+=async(s,e)=>await ApplyAsync(true);SetupTest();busy=true;presets.SelectedIndex=0;notice="Читаем настройки…";RefreshView();
        }
        internal async System.Threading.Tasks.Task InitializeAsync()
        {
            // Navigation stays locked until the first read, and any upgrade, has finished.
            Host.LockNavigation(true);
            // If the status reports "upgrade", the upgrade runs on a worker thread and the state
            // is read again.
            try{await ReadInstalledStateAsync();if(needsUpgrade){notice="Обновляем наблюдатель…";RefreshView();await System.Threading.Tasks.Task.Run(ResolutionManager.Upgrade);await ReadInstalledStateAsync();}notice=null;}
            catch(Exception exception){notice=needsUpgrade?"Требуется обновить наблюдатель":"Ошибка чтения настроек";MessageBox.Show(Host,exception.Message,"Переключатель разрешения",MessageBoxButtons.OK,MessageBoxIcon.Error);}
            finally{busy=false;Host.LockNavigation(false);}
            // The notice is saved and restored because EditDimensions clears it. A saved
            // "1920x1080" splits into two parts that fill the boxes under updating, and then one
            // EditDimensions call selects the matching item. With no saved size, the first preset
            // stays selected.
            var keep=notice;var parts=(saved??"").Split('x');if(parts.Length==2){updating=true;widthBox.Text=parts[0];heightBox.Text=parts[1];updating=false;EditDimensions();}else presets.SelectedIndex=0;notice=keep;RefreshView();
        }
        /// <summary>
        /// Ten characters can still exceed int, and TryParse then reports the value as invalid.
        /// </summary>
        private static Panel Input(string name,out TextBox box)
        {var frame=new SurfacePanel{BackColor=Theme.Surface,Fill=Theme.Higher,Radius=9};box=new TextBox{BorderStyle=BorderStyle.None,BackColor=Theme.Higher,ForeColor=Theme.Ink,Font=Theme.Font(12F),AccessibleName=name,MaxLength=10};frame.Controls.Add(box);return frame;}
        // The owner-drawn list needs explicit, theme-aware item painting.
        private void DrawPreset(object sender,DrawItemEventArgs e)
        {
            // The highlight is drawn only for selected entries in the open list, not in the closed
            // edit area.
            using(var back=new System.Drawing.SolidBrush((e.State&DrawItemState.Selected)!=0&&(e.State&DrawItemState.ComboBoxEdit)==0?Theme.Selected:Theme.Higher))e.Graphics.FillRectangle(back,e.Bounds);
            if(e.Index>=0){var r=System.Drawing.Rectangle.Inflate(e.Bounds,-6,0);Theme.Text(e.Graphics,(string)presets.Items[e.Index],presets.Font,Theme.Ink,r,TextFormatFlags.Default);}e.DrawFocusRectangle();
        }
        private void ChoosePreset()
        {
            if(updating||presets.SelectedIndex<0)return;notice=null;int index=presets.SelectedIndex;
            // A preset writes both boxes under updating, so their TextChanged events do not call
            // back into EditDimensions. The custom item keeps the typed values and focuses the
            // width box when the page is visible.
            if(index<ResolutionPresets.Values.Length){updating=true;var p=ResolutionPresets.Values[index];widthBox.Text=p.Width.ToString();heightBox.Text=p.Height.ToString();updating=false;}
            else if(Visible){widthBox.Focus();widthBox.SelectAll();}
            RefreshView();
        }
        private void EditDimensions()
        {
            // The parse result is ignored on purpose. An unparsable box yields 0, which simply
            // matches no preset.
            if(updating)return;notice=null;int width,height;TryDimensions(out width,out height);
            int match=Array.FindIndex(ResolutionPresets.Values,p=>p.Width==width&&p.Height==height);
            // For example, 1920 and 1080 select that preset's index, while any size without a
            // matching preset selects the custom item.
            updating=true;presets.SelectedIndex=match<0?ResolutionPresets.Values.Length:match;updating=false;RefreshView();
        }
        private bool TryDimensions(out int width,out int height)
        {bool okWidth=int.TryParse(widthBox.Text.Trim(),out width),okHeight=int.TryParse(heightBox.Text.Trim(),out height);return okWidth&&okHeight&&width>=320&&height>=200;}
        private async System.Threading.Tasks.Task ReadInstalledStateAsync()
        {var state=await System.Threading.Tasks.Task.Run(ResolutionManager.Status);installed=state.installed;needsUpgrade=state.needsUpgrade;saved=state.resolution;stateKnown=true;}
        private void RefreshView()
        {
            // There is something to save when an upgrade is needed, nothing is installed, or the
            // boxes differ from saved (compared case-insensitively). For example, with "1920x1080"
            // installed and the boxes at 1920 and 1080, save stays disabled.
            int width,height;bool valid=TryDimensions(out width,out height);bool changed=needsUpgrade||!installed||!string.Equals(saved,width+"x"+height,StringComparison.OrdinalIgnoreCase);
            testMode.Enabled=stateKnown&&!needsUpgrade&&!busy&&valid;
            save.Text=needsUpgrade?"Обновить":installed?"Сохранить":"Включить";save.Enabled=stateKnown&&!busy&&valid&&changed;disable.Enabled=installed&&!busy;card.Enabled=!busy;
            // The feedback text uses the first that applies: the notice, then the minimum-size
            // warning, then the switcher state.
            Feedback.Text=notice??(!valid?"Минимальное разрешение — 320 × 200.":(installed?"Автопереключение включено  ·  "+saved.Replace("x"," × "):"Автопереключение выключено"));Feedback.ForeColor=!valid?Theme.Warn:Theme.Soft;
            // A ratio exists only for a preset; a custom size passes "-".
            string ratio=presets.SelectedIndex>=0&&presets.SelectedIndex<ResolutionPresets.Values.Length?ResolutionPresets.Values[presets.SelectedIndex].Ratio:"-";
            // Invalid input sends a 0 × 0 size to the preview.
            preview.UpdatePreview(valid?width:0,valid?height:0,ratio);
        }
        private async System.Threading.Tasks.Task ApplyAsync(bool enable)
        {
            // Disabling is allowed even when the boxes are invalid, because width and height are
            // used only when enabling.
            int width,height;if(busy||(!TryDimensions(out width,out height)&&enable))return;
            busy=true;Host.LockNavigation(true);notice=enable?"Сохраняем настройки…":"Отключаем переключение…";RefreshView();
            try
            {
                if(enable){var availability=await System.Threading.Tasks.Task.Run(()=>ResolutionManager.CheckMode(width,height));
                    // The default button is No. Declining returns early, and the finally block
                    // still clears busy and refreshes the view.
                    if(!availability.available&&MessageBox.Show(Host,"Режим "+width+" × "+height+" при "+availability.hz+" Гц не найден. Чтобы его использовать, добавьте пользовательское разрешение в настройках видеодрайвера.\n\nСохранить этот режим?","Режим недоступен",MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button2)!=DialogResult.Yes){notice=null;return;}}
                await System.Threading.Tasks.Task.Run(()=>{if(enable)ResolutionManager.InstallAndRun(width,height);else ResolutionManager.Uninstall();});
                // Reading the state again confirms the change took effect, and a mismatch is
                // handled like any other failure.
                await ReadInstalledStateAsync();if(installed!=enable)throw new InvalidOperationException("Не удалось изменить состояние переключателя.");
                notice=enable?"Сохранено. Режим включится при входе в игру.":"Автопереключение отключено.";
            }
            catch(Exception exception)
            {
                // If reading the state fails again, stateKnown drops to false, which keeps save
                // and test disabled until a later read succeeds.
                try{await ReadInstalledStateAsync();}catch{stateKnown=false;}
                notice="Не удалось изменить настройки";MessageBox.Show(Host,exception.Message,"Настройки разрешения",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
            finally{busy=false;Host.LockNavigation(false);RefreshView();}
        }
        internal override int ArrangeBody(int width)
        {
            LayoutHeading(width);
            // The body is laid out at fixed coordinates with a 28-pixel side margin, and the
            // returned 518 is its height.
            int available=width-56;Theme.Place(preview,28,105,available,128);Theme.Place(card,28,251,available,245);
            Theme.Place(section,20,15,available-40,35);Theme.Place(caption,21,64,available-42,23);Theme.Place(presets,20,93,available-40,32);presets.ItemHeight=Theme.Px(this,30);
            // Two equal columns with a gap hold the width and height fields.
            int half=(available-55)/2;Theme.Place(widthLabel,21,151,half,24);Theme.Place(heightLabel,36+half,151,half,24);
            Theme.Place(widthField,20,180,half,43);Theme.Place(heightField,35+half,180,half,43);Theme.Place(widthBox,12,10,half-24,25);Theme.Place(heightBox,12,10,half-24,25);
            return 518;
        }
        /// <summary>
        /// Below 690 the feedback text takes a full row, and the three buttons move below it.
        /// </summary>
        internal override void ArrangeActions(int width){bool compact=width<690;Theme.Place(Feedback,28,compact?1:6,compact?width-56:width-501,compact?27:64);int top=compact?31:15,height=compact?39:46;Theme.Place(testMode,width-463,top,168,height);Theme.Place(disable,width-290,top,127,height);Theme.Place(save,width-153,top,125,height);}
        private void SetupTest()
        {
            Actions.Controls.Add(testMode);
            // The same button starts a trial or ends the running one early, depending on testId.
            testMode.Click+=async(s,e)=>{if(testId==null)await TestAsync();else await EndTestAsync();};
            // For example, 3.4 s elapsed gives 15 − 3 = 12 s left. The value is clamped at 0,
            // which switches the text to the revert message.
            countdown.Tick+=(s,e)=>{int left=Math.Max(0,15-(int)elapsed.Elapsed.TotalSeconds);Feedback.Text=left==0?"Возвращаем исходный режим…":"Автовозврат через "+left+" с";};
        }
        // Applies the chosen mode for a short trial; the original mode comes back on its own.
        private async System.Threading.Tasks.Task TestAsync()
        {
            int width,height;if(busy||!TryDimensions(out width,out height))return;
            // A fresh token ties progress messages and any early-end request to this trial only.
            string token=Guid.NewGuid().ToString("N");testId=token;busy=true;ending=false;Host.LockNavigation(true,true);notice="Проверяем видеорежим…";RefreshView();
            // Progress<T> is created on the UI thread, so its callback runs there. It reacts only
            // to "STARTED" for the current token on an undisposed page, then starts the clock and
            // re-enables the button as "return now".
            IProgress<string> progress=new Progress<string>(message=>{if(IsDisposed||token!=testId||message!="STARTED")return;elapsed.Restart();countdown.Start();Feedback.Text="Автовозврат через 15 с";testMode.Text="Вернуть сейчас";testMode.Enabled=true;});
            // The awaited Engine.Run returns only when the trial run ends, so the success notice
            // follows the restore.
            try{await System.Threading.Tasks.Task.Run(()=>Engine.Run("preview "+width+" "+height+" "+token,progress.Report));notice="Тест завершён. Исходный режим восстановлен.";}
            catch(Exception exception){notice="Не удалось завершить тест";if(!IsDisposed)MessageBox.Show(Host,exception.Message,"Проверка разрешения",MessageBoxButtons.OK,MessageBoxIcon.Warning);}
            finally{testId=null;if(!IsDisposed){countdown.Stop();elapsed.Reset();testMode.Text="Тест на 15 секунд";busy=false;Host.LockNavigation(false);RefreshView();}}
        }
        /// <summary>
        /// Asks Engine to end the current trial early; the running TestAsync then finishes and
        /// clears the trial state.
        /// </summary>
        private async System.Threading.Tasks.Task EndTestAsync()
        {
            // An early end is accepted only after STARTED, and only once per trial. The token is
            // captured so a later trial is not affected.
            if(ending||!elapsed.IsRunning||testId==null)return;ending=true;string token=testId;testMode.Enabled=false;
            try{await System.Threading.Tasks.Task.Run(()=>Engine.Run("end-preview "+token));}
            catch(Exception exception){if(!IsDisposed&&token==testId){Feedback.Text=exception.Message;ending=false;testMode.Enabled=true;}}
        }
        /// <summary>
        /// The countdown timer is owned by the page and is released together with it.
        /// </summary>
        protected override void Dispose(bool disposing){if(disposing)countdown.Dispose();base.Dispose(disposing);}
    }
}
