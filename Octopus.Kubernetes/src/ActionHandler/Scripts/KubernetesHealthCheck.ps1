# Health check of the Kubernetes target %DEPLOYMENTTARGETID%: the cluster must answer kubectl.
Write-Host "Checking the cluster (thumbprint %THUMBPRINT%)"
kubectl version --request-timeout=60s
if ($LASTEXITCODE -ne 0) {
    Write-Host "The Kubernetes target %DEPLOYMENTTARGETID% could not reach its cluster."
    exit 1
}
