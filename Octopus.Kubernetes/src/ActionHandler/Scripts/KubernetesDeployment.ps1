# Applies the resource files that the step wrote beside this script, in dependency order.
$ErrorActionPreference = "Stop"
foreach ($file in @("feedsecrets.yml", "secret.yml", "configmap.yml", "customresource.yml", "deployment.yml", "service.yml", "ingress.yml")) {
    if (Test-Path $file) {
        Write-Host "Applying $file"
        kubectl apply -f $file
        if ($LASTEXITCODE -ne 0) { exit $LASTEXITCODE }
    }
}
