/*
 * A startup window that, once loaded, shows a fixed user name and status, waits three seconds,
 * then opens SelecionarProjetoWindow as the application's main window and closes itself. It also
 * holds an online check: it reads a licence number, downloads the base address plus that number
 * plus ".lic" over HTTP, and on non-empty content shows its first line as the user name and hands
 * off to the same window. Any failure shows a message, waits three seconds and shuts the
 * application down. UpdateStatus drives the status text and progress bar for every step.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Windows;

namespace JalsaFen
{
    public partial class LicenseWindow : Window
    {
        private const string LICENSE_BASE_URL = "http://www.licencas.example/licencas/";
        private bool isLicenseValid = false;
        /// <summary>
        /// Stops LicenseWindow_Loaded from starting a second check while one is running. It is set
        /// back to false only when the licence number is empty.
        /// </summary>
        private bool isVerifying = false;

        public LicenseWindow()
        {
            InitializeComponent();

            isLicenseValid = true;
            // The handler is async so the three-second wait does not block the UI thread while the
            // status message is shown.
            this.Loaded += async (s, e) =>
            {
                // Simular login bem-sucedido
                txtUserName.Text = "Usuário - Empresa Exemplo";
                UpdateStatus("Verificando licença...", true);

                // Aguardar um pouco para simular processamento
                await Task.Delay(3000);

                // Fechar a janela de licença e abrir a janela principal
                var app = System.Windows.Application.Current;
                // Switching to OnMainWindowClose and pointing MainWindow at the new window before
                // this.Close() means closing this window does not end the application. From then
                // on, closing the new window does.
                app.ShutdownMode = ShutdownMode.OnMainWindowClose;
                
                var mainWindow = new SelecionarProjetoWindow(null);
                app.MainWindow = mainWindow;
                mainWindow.Show();
                
                this.Close();
            };
            
        }



        /// <summary>
        /// This async void handler waits 500 ms before checking and ignores repeat calls while
        /// isVerifying is set.
        /// </summary>
        private async void LicenseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (isVerifying) return;

            isVerifying = true;

            // Aguardar um pouco para garantir que a UI está totalmente carregada
            await Task.Delay(500);

            await VerifyLicense();
        }


        private async Task VerifyLicense()
        {
            try
            {
                // Surrounding spaces are trimmed. An empty number only shows a prompt and allows a
                // retry; it does not shut down.
                string licenseNumber = txtLicenseNumber.Text.Trim();

                if (string.IsNullOrEmpty(licenseNumber))
                {
                    UpdateStatus("Por favor, insira o número da licença.", false);
                    isVerifying = false;
                    return;
                }

                UpdateStatus("Conectando ao servidor...", true);

                // Construir URL da licença
                string licenseUrl = LICENSE_BASE_URL + licenseNumber + ".lic";

                // A new client is created for each check and disposed when the using block ends.
                // The 10-second timeout covers the whole request.
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);

                    UpdateStatus("Verificando licença online...", true);

                    try
                    {
                        // A timeout surfaces as TaskCanceledException, caught below, rather than
                        // as an HTTP status.
                        HttpResponseMessage response = await client.GetAsync(licenseUrl);

                        if (response.IsSuccessStatusCode)
                        {
                            string licenseContent = await response.Content.ReadAsStringAsync();

                            // Content that is empty or only whitespace counts as an invalid
                            // licence, even with a success status.
                            if (!string.IsNullOrWhiteSpace(licenseContent))
                            {
                                // Licença válida - preencher nome do usuário se disponível
                                string[] lines = licenseContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                if (lines.Length > 0)
                                {
                                    txtUserName.Text = lines[0];
                                }

                                UpdateStatus("Licença válida! Iniciando programa...", true);

                                // Aguardar um pouco para mostrar mensagem de sucesso
                                await Task.Delay(1500);

                                isLicenseValid = true;

                                // Fechar a janela de licença e abrir a janela principal
                                var app = System.Windows.Application.Current;
                                app.ShutdownMode = ShutdownMode.OnMainWindowClose;

                                // The same handoff as in the constructor: set the shutdown mode,
                                // replace MainWindow, show it, then close this window.
                                var mainWindow = new SelecionarProjetoWindow(null);
                                app.MainWindow = mainWindow;
                                mainWindow.Show();

                                this.Close();
                            }
                            else
                            {
                                UpdateStatus("Arquivo de licença vazio ou inválido.\nO programa será fechado.", false);
                                await Task.Delay(3000);
                                System.Windows.Application.Current.Shutdown();
                            }
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            UpdateStatus("Licença não encontrada no servidor.\nO programa será fechado.", false);
                            await Task.Delay(3000);
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            UpdateStatus($"Erro ao verificar licença: {response.StatusCode}\nO programa será fechado.", false);
                            await Task.Delay(3000);
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                    catch (HttpRequestException)
                    {
                        UpdateStatus("Erro de conexão com a internet.\nVerifique sua conexão e tente novamente.\nO programa será fechado.", false);
                        await Task.Delay(3000);
                        System.Windows.Application.Current.Shutdown();
                    }
                    catch (TaskCanceledException)
                    {
                        UpdateStatus("Tempo de conexão esgotado.\nO programa será fechado.", false);
                        await Task.Delay(3000);
                        System.Windows.Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus($"Erro inesperado: {ex.Message}\nO programa será fechado.", false);
                await Task.Delay(3000);
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// With showProgress true, the bar is shown in indeterminate mode. With false, it is
        /// collapsed, which also frees its layout space.
        /// </summary>
        private void UpdateStatus(string message, bool showProgress)
        {
            txtStatus.Text = message;
            progressBar.IsIndeterminate = showProgress;
            progressBar.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
        }
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // On .NET Core and later, UseShellExecute must be true for a URL to open in the
            // default handler. Handled = true stops the Hyperlink from also trying to navigate
            // itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
